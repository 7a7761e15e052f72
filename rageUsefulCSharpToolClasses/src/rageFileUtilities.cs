/*
 * Recursive helpers for local files and folders: deleting, moving, copying, listing, comparing and
 * syncing trees, plus path-string splitting, a registry read, a wrapper that lists open handles
 * and a user.config lookup. Many operations report failure through an out rageStatus built with a
 * message. The recursive ones descend into subfolders first, then handle the files, and stop at
 * the first failing status. MakeDir and GetLocationFromPath underpin the move and copy methods by
 * creating every missing parent folder of a destination before writing. Folder syncing first
 * probes robocopy and then picks either an external robocopy run or a managed recursive copy. All
 * members are static and share no state.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Reflection;

namespace rageUsefulCSharpToolClasses
{
	#region rageFileUtilities class
	public class rageFileUtilities
	{
		/// <summary>
		/// Deletes a folder tree bottom-up: each subfolder recursively, then each file through
		/// DeleteLocalFile, then the now-empty folder itself. The first failing status is returned
		/// at once, leaving the rest of the tree in place. A folder that does not exist counts as
		/// success.
		/// </summary>
		public static void DeleteLocalFolder(string strFolderToDelete, out rageStatus obStatus)
		{
			// Normalizing to backslashes and dropping one trailing separator gives the calls below
			// a plain folder path, e.g. "c:/a/b/" becomes "c:\a\b".
			strFolderToDelete = strFolderToDelete.Replace('/','\\');
			if (strFolderToDelete.EndsWith("\\"))
			{
				strFolderToDelete = strFolderToDelete.Substring(0,strFolderToDelete.Length-1);
			}

			if (Directory.Exists(strFolderToDelete))
			{
				string[] directories = Directory.GetDirectories(strFolderToDelete, "*");
				foreach (string directory in directories) 
				{
					DeleteLocalFolder(directory, out obStatus);
					if (!obStatus.Success()) return;
				}

				string[] files = Directory.GetFiles(strFolderToDelete, "*");
				foreach (string file in files) 
				{
					DeleteLocalFile(file, out obStatus);
					if (!obStatus.Success()) return;
				}

				DirectoryInfo dir_info = new DirectoryInfo(strFolderToDelete);
				// Clears the folder's own attributes so a read-only flag does not block
				// Directory.Delete; the files were cleared one by one by DeleteLocalFile.
				dir_info.Attributes = 0;

				try
				{
					// The contents are already gone at this point, so the recursive flag only
					// matters for entries created in the meantime.
					Directory.Delete(strFolderToDelete, true);
				}
				catch
				{
					obStatus = new rageStatus("Unable to delete "+strFolderToDelete+"\nThis probably means it it currently being used by another process.  Try closing any open applications.");
					return;
				}

				// A delete that threw nothing but left the folder in place is still reported as a
				// failure rather than success.
				if (Directory.Exists(strFolderToDelete))
				{
					obStatus = new rageStatus("There is something odd about the folder "+strFolderToDelete+"\nIt deleted without any errors being reported, but it still exists.");
					return;
				}
			}
			obStatus = new rageStatus();
		}

		/// <summary>
		/// Creates the destination's parent chain first, because Directory.Move needs that parent
		/// to exist. Each caught exception type becomes a status message. Exception types not
		/// listed here, such as UnauthorizedAccessException, propagate to the caller.
		/// </summary>
		public static void MoveLocalFolder(string strSourcePath, string strDestinationPath, out rageStatus obStatus)
		{
			obStatus = new rageStatus();

			MakeDir(GetLocationFromPath(strDestinationPath));

			try
			{
				Directory.Move(strSourcePath, strDestinationPath); 
			}
			catch (ArgumentNullException)
			{
				obStatus = new rageStatus("MoveLocalFolder : Path is a null reference.");
			}
			catch (System.Security.SecurityException)
			{
				obStatus = new rageStatus("System.Security.SecurityException : Unable to move "+strSourcePath+" to "+strDestinationPath+". Permission is denied.\nThis probably means it it currently being used by another process.  Try closing any open applications.");
			}
			catch (ArgumentException)
			{
				// Reached for argument errors other than a null path; the more specific
				// ArgumentNullException catch must come first, as C# requires for a derived
				// exception type.
				obStatus = new rageStatus(strSourcePath+" or "+strDestinationPath+" is not a valid folder name.");
			}
			catch (IOException)
			{
				// DirectoryNotFoundException derives from IOException, so a missing source also
				// lands here with this message.
				obStatus = new rageStatus("System.IO.IOException : Unable to move "+strSourcePath+" to "+strDestinationPath+". Permission is denied.\nThis probably means it it currently being used by another process.  Try closing any open applications.");
			}

			return;
		}

		/// <summary>
		/// Always copies and overwrites, whatever the file times.
		/// </summary>
		public static void CopyLocalFolder(string strSourcePath, string strDestinationPath, out rageStatus obStatus)
		{
			CopyLocalFolder(strSourcePath, strDestinationPath, false, out obStatus);
		}
		/// <summary>
		/// Mirrors the source tree into the destination. Each subfolder "src/x" recurses into
		/// destination+"/x", and each file goes through CopyFile with the same newer-only rule. A
		/// failed subfolder returns at once. A failed file stops the file loop, and the method ends
		/// with that failing status still in obStatus.
		/// </summary>
		public static void CopyLocalFolder(string strSourcePath, string strDestinationPath, bool bOnlyIfNewer, out rageStatus obStatus)
		{
			obStatus = new rageStatus();
			// Called before the existence check, so a missing source still leaves an empty
			// destination folder and a successful status.
			MakeDir(strDestinationPath);
			if (Directory.Exists(strSourcePath))
			{
				string[] directories = Directory.GetDirectories(strSourcePath, "*");
				foreach (string directory in directories) 
				{
					CopyLocalFolder(directory, strDestinationPath+"/"+GetFilenameFromFilePath(directory), bOnlyIfNewer, out obStatus);
					if (!obStatus.Success()) return;
				}

				string[] files = Directory.GetFiles(strSourcePath, "*");
				foreach (string file in files) 
				{
					CopyFile(file, strDestinationPath+"/"+GetFilenameFromFilePath(file), bOnlyIfNewer, out obStatus);
					if (!obStatus.Success()) break;
				}
			}
		}

		/// <summary>
		/// Paths are switched to forward slashes and the destination's parent chain is created
		/// first. File.Move does not overwrite, so an existing destination file ends in the
		/// IOException branch; MoveFile is the variant that replaces it.
		/// </summary>
		public static void MoveLocalFile(string strSourcePath, string strDestinationPath, out rageStatus obStatus)
		{
			obStatus = new rageStatus();

			strSourcePath = strSourcePath.Replace('\\','/');
			strDestinationPath = strDestinationPath.Replace('\\','/');
			MakeDir(GetLocationFromPath(strDestinationPath));

			try
			{
				System.IO.File.Move(strSourcePath, strDestinationPath); 
			}
			catch (ArgumentNullException)
			{
				obStatus = new rageStatus("MoveLocalFile : Path is a null reference.");
			}
			catch (System.Security.SecurityException)
			{
				obStatus = new rageStatus("Unable to move "+strSourcePath+" to "+strDestinationPath+". Permission is denied.\nThis probably means it it currently being used by another process.  Try closing any open applications.");
			}
			catch (ArgumentException)
			{
				obStatus = new rageStatus(strSourcePath+" or "+strDestinationPath+" is not a vaild File name.");
			}
			catch (IOException)
			{
				obStatus = new rageStatus("Unable to move "+strSourcePath+" to "+strDestinationPath+". Unknown reason.\nThis probably means it it currently being used by another process.  Try closing any open applications.");
			}

			return;
		}

		/// <summary>
		/// Deletes only the files matching the pattern, e.g. "*.tmp", in the folder and every
		/// subfolder, and leaves all folders in place. Attributes are cleared before each delete.
		/// The first failure returns that status at once, and a missing folder counts as success.
		/// </summary>
		public static void DeleteFilesFromLocalFolder(string strFolderToDelete, string strSearchString, out rageStatus obStatus)
		{
			strFolderToDelete = strFolderToDelete.Replace('/','\\');
			if (Directory.Exists(strFolderToDelete))
			{
				string[] directories = Directory.GetDirectories(strFolderToDelete, "*");
				foreach (string directory in directories) 
				{
					DeleteFilesFromLocalFolder(directory, strSearchString, out obStatus);
					if (!obStatus.Success()) return;
				}

				// The pattern is applied to this folder's files only; the recursion above covers
				// the subfolders.
				string[] files = Directory.GetFiles(strFolderToDelete, strSearchString);
				foreach (string file in files) 
				{
					try
					{
						FileInfo file_info = new FileInfo(file);
						file_info.Attributes = 0;
						System.IO.File.Delete(file);
					}
					catch
					{
						obStatus = new rageStatus("Unable to delete "+file+"\nThis probably means it it currently being used by another process.  Try closing any open applications.");
						return;
					}
				}
			}

			obStatus = new rageStatus();
		}

		/// <summary>
		/// A missing file counts as success, which lets CopyFile and MoveFile call this on a
		/// destination that may not exist yet.
		/// </summary>
		public static void DeleteLocalFile(string strFileToDelete, out rageStatus obStatus)
		{
			if (System.IO.File.Exists(strFileToDelete))
			{
				try
				{
					FileInfo file_info = new FileInfo(strFileToDelete);
					// File.Delete refuses read-only files, so the attributes are reset to none
					// first.
					file_info.Attributes = 0;
					System.IO.File.Delete(strFileToDelete);
				}
				catch
				{
					obStatus = new rageStatus("Unable to delete "+strFileToDelete+"\nThis probably means it it currently being used by another process.  Try closing any open applications.");
					return;
				}

				if (System.IO.File.Exists(strFileToDelete))
				{
					obStatus = new rageStatus("There is something odd about the file "+strFileToDelete+"\nIt deleted without any errors being reported, but it still exists.");
					return;
				}
			}
			obStatus = new rageStatus();
		}

		/// <summary>
		/// Returns the text before the last '/' or '\', with trailing separators stripped first by
		/// recursion. For example, "a/b/c/" recurses on "a/b/c" and returns "a/b". A string with no
		/// separator comes back unchanged, and MakeDir relies on that equality to stop recursing.
		/// </summary>
		public static string GetLocationFromPath(string strPathIn)
		{
			char[] delimiter = {'/','\\'};

			int last_index = strPathIn.LastIndexOfAny(delimiter);

			// The last separator is the final character, so the path is trimmed by one and
			// retried.
			if (last_index+1==strPathIn.Length)
			{
				return GetLocationFromPath( strPathIn.Substring(0,last_index) );
			}

			if (last_index!=-1)
				return strPathIn.Substring( 0, last_index );
			else
				return strPathIn; 
		}

		/// <summary>
		/// Returns the text after the last '/' or '\', e.g. "a\b/c.txt" gives "c.txt". A string
		/// with no separator is returned whole.
		/// </summary>
		public static string GetFilenameFromFilePath(string strPathIn)
		{
			char[] delimiter = {'/','\\'};
			int last_index = -1;

			last_index = strPathIn.LastIndexOfAny(delimiter);
			if (last_index!=-1)
				return strPathIn.Substring( last_index+1, strPathIn.Length-last_index-1 );
			else
				return strPathIn; 
		}

		/// <summary>
		/// Counts the leading segments the two paths share, comparing case-insensitively, then
		/// emits one ".." for each remaining segment of the base and appends the rest of the
		/// absolute path. Splitting uses only Path.DirectorySeparatorChar, so the other slash style
		/// is not treated as a separator.
		/// </summary>
		public static string GetRelativePath(string strAbsolutePath, string strRelativeToDir)
		{
			char sep = Path.DirectorySeparatorChar;

			string[] relative_to_chunks = strRelativeToDir.Trim(sep).Split(sep);
			string[] absolute_path_chunks = strAbsolutePath.Trim(sep).Split(sep);

			// Example: "c:\a\b\f.txt" against "c:\a\c\d" shares "c:" and "a", so the count is 2.
			// Two ".." follow, giving "..\..\b\f.txt". Against "c:\a" the count is also 2 but no
			// ".." is needed, giving ".\b\f.txt".
			int no_chunks_in_common = 0;
			for (int i=0;i<Math.Min(relative_to_chunks.Length, absolute_path_chunks.Length);i++)
			{
				if (!relative_to_chunks[i].ToLower().Equals(absolute_path_chunks[i].ToLower()))
					break;
				no_chunks_in_common++;
			}

			// With no shared first segment, such as a different drive, no relative form exists and
			// the absolute path is returned unchanged.
			if (no_chunks_in_common == 0) return strAbsolutePath;

			string relative_path = string.Empty;
			for (int i=no_chunks_in_common;i<relative_to_chunks.Length;i++)
			{
				if (i>no_chunks_in_common)
					relative_path += sep;
				relative_path += "..";
			}

			if (relative_path.Length == 0)
				relative_path = ".";

			for (int i=no_chunks_in_common;i<absolute_path_chunks.Length;i++)
			{
				relative_path += sep;
				relative_path += absolute_path_chunks[i];
			}

			return relative_path;
		}

		/// <summary>
		/// Cuts at the last '.', e.g. "a.b.c" gives "a.b". A name with no dot is returned
		/// unchanged.
		/// </summary>
		public static string RemoveFileExtension(string strFilename)
		{
			int last_index = -1;

			last_index = strFilename.LastIndexOf(".");
			if (last_index!=-1)
				return strFilename.Substring( 0, last_index );
			else
				return strFilename; 
		}

		/// <summary>
		/// Unlike MoveLocalFile, this deletes any existing destination first so the move replaces
		/// it, and it does not create the destination's parent folder. Any exception becomes a
		/// failing status that carries the full exception text.
		/// </summary>
		public static void MoveFile(string strSrcFilepath, string strDstFilepath, out rageStatus obStatus)
		{
			try
			{
				DeleteLocalFile(strDstFilepath, out obStatus);
				if (!obStatus.Success()) return;

				File.Move(strSrcFilepath, strDstFilepath);
			}
			catch (Exception exc)
			{
				obStatus = new rageStatus("Failed to move "+strSrcFilepath+" to "+strDstFilepath+" : "+exc.ToString());
				return;
			}
			obStatus = new rageStatus();
		}

		/// <summary>
		/// Always copies, whatever the file times.
		/// </summary>
		public static void CopyFile(string strSrcFilepath, string strDstFilepath, out rageStatus obStatus)
		{
			CopyFile(strSrcFilepath, strDstFilepath, false, out obStatus);
		}

		/// <summary>
		/// With bOnlyIfNewer set, an existing destination whose write time is equal to or later
		/// than the source's is left alone and reported as success. For example, a source written
		/// at 10:00 and a destination written at 10:05 means no copy. Otherwise the destination is
		/// deleted, its parent chain created, and the file copied.
		/// </summary>
		public static void CopyFile(string strSrcFilepath, string strDstFilepath, bool bOnlyIfNewer, out rageStatus obStatus)
		{
			try
			{
				if (bOnlyIfNewer && File.Exists(strDstFilepath) && File.GetLastWriteTime(strSrcFilepath)<=File.GetLastWriteTime(strDstFilepath))
				{
					obStatus = new rageStatus();
					return;
				}

				// File.Copy without the overwrite flag throws when the target exists, so the old
				// copy is removed first; DeleteLocalFile also clears a read-only flag on it.
				DeleteLocalFile(strDstFilepath, out obStatus);
				if (!obStatus.Success()) return;

				MakeDir(GetLocationFromPath(strDstFilepath));
				File.Copy(strSrcFilepath, strDstFilepath);
			}
			catch (Exception exc)
			{
				obStatus = new rageStatus("Failed to copy "+strSrcFilepath+" to "+strDstFilepath+" : "+exc.ToString());
				return;
			}
			obStatus = new rageStatus();
		}

		/// <summary>
		/// Creates the folder and any missing parents, outermost first, by recursing on
		/// GetLocationFromPath until it reaches an existing folder or a string with no separator
		/// left. Paths are switched to forward slashes so the share test below sees one style.
		/// </summary>
		public static void MakeDir(string strDirectoryPath)
		{
			strDirectoryPath = strDirectoryPath.Replace('\\','/');
			if (!Directory.Exists(strDirectoryPath))
			{
				string strSourceFolder = GetLocationFromPath(strDirectoryPath);
				// GetLocationFromPath returns its input only when no separator remains, which ends
				// the recursion.
				if (strSourceFolder!=strDirectoryPath)
				{
					MakeDir(GetLocationFromPath(strDirectoryPath));
				}
				//don't build network shares - that fails to work for some odd reason
				if (strDirectoryPath.StartsWith("//") && strDirectoryPath.Substring(2,strDirectoryPath.Length-2).IndexOf("/")==-1)
					return;

				// For "//srv/share/dir" the recursion reaches "//srv", which returns above without
				// creating anything; "//srv/share" and "//srv/share/dir" are then passed on here
				// if they do not exist.
				Directory.CreateDirectory(strDirectoryPath);
			}
		}
		
		/// <summary>
		/// Returns the full paths of matching files in the folder and all subfolders. Each
		/// subfolder's files come before the folder's own files. A missing folder yields an empty
		/// list.
		/// </summary>
		public static ArrayList GetFileList(string strFolder, string strSearchString)
		{
			ArrayList list = new ArrayList();
			if (Directory.Exists(strFolder))
			{
				string[] directories = Directory.GetDirectories(strFolder, "*");
				foreach (string directory in directories) 
				{
					list.AddRange(GetFileList(directory, strSearchString));
				}

				string[] files = Directory.GetFiles(strFolder, strSearchString);
				foreach (string file in files) 
				{
					list.Add(file);
				}
			}

			return list;
		}

		/// <summary>
		/// Same walk and ordering as GetFileList, returned as a typed list; CompareFolders builds
		/// on it.
		/// </summary>
		public static List<string> GetFilesAsStringList(string strFolder, string strSearchString)
		{
			List<string> list = new List<string>();
			if (Directory.Exists(strFolder))
			{
				string[] directories = System.IO.Directory.GetDirectories(strFolder, "*");
				foreach (string directory in directories) 
				{
					list.AddRange(GetFilesAsStringList(directory, strSearchString));
				}

				string[] files = System.IO.Directory.GetFiles(strFolder, strSearchString);
				foreach (string file in files) 
				{
					list.Add(file);
				}
			}

			return list;
		}

		/// <summary>
		/// Runs handle.exe from the first PATH entry that holds it, passing the search path as the
		/// argument. Each output line containing "pid:" is parsed into the three lists at the same
		/// index: process name, PID and file name. Lines without "pid:" are ignored.
		/// </summary>
		public static void GetOpenHandles(string strPathToSearchFor, out ArrayList obAStrPIDs, out ArrayList obAStrProcessNames, out ArrayList obAStrFileNames, out rageStatus obStatus)
		{
			obAStrPIDs = new ArrayList();
			obAStrProcessNames = new ArrayList();
			obAStrFileNames = new ArrayList();

			// PATH entries are split on ';'. The entry is lowercased so the prefix check below
			// compares it against the lowercased search path.
			string[] dirs = Environment.GetEnvironmentVariable("PATH").Split(";".ToCharArray());
			string handle_exe = "";
			foreach (string dir in dirs) 
			{
				if (System.IO.File.Exists(dir+"\\handle.exe"))
				{
					handle_exe = dir.ToLower()+"\\handle.exe";
					break;
				}
			}

			if (handle_exe=="")
			{
				obStatus = new rageStatus("Unable to find handle.exe in your path.  This is usually found in T:/rage/tools/Modules/base/rage/exes");
				return;
			}

			if (handle_exe.StartsWith(strPathToSearchFor.ToLower()))
			{
				//if handle.exe is being used (doh) then copy it to the temp folder so that it doesn't give a false returns
				string handle_temp_exe = Environment.GetEnvironmentVariable("TEMP")+"\\handle.exe";
				CopyFile(handle_exe, handle_temp_exe, out obStatus);
				if (!obStatus.Success()) 
					return;

				handle_exe = handle_temp_exe;
			}

			//remove the drive specifier as this causes handle.exe to fail on paths on a different drive than where the app has been run from
			int indexColon = strPathToSearchFor.LastIndexOf(":");
			if (indexColon>-1)
			{
				// Drops the colon and the character after it, e.g. "c:\work\data" becomes
				// "work\data".
				strPathToSearchFor = strPathToSearchFor.Substring(indexColon+2, strPathToSearchFor.Length-indexColon-2);
			}

			rageExecuteCommand execute;
			execute = new rageExecuteCommand(handle_exe, strPathToSearchFor.Replace("/","\\"), out obStatus);

			obStatus = new rageStatus();
			foreach (string line in execute.GetLogAsArray()) 
			{
				// is this line a reference to a pid
				int index = line.IndexOf("pid:");
				
				if (index>-1)
				{
					// For a line such as "app.exe pid: 1234 type: File 1A4: C:\w\a.txt", the text
					// before "pid:" trimmed gives "app.exe".
					string strProcessName = line.Substring(0,index);
					strProcessName = strProcessName.TrimStart(" ".ToCharArray());
					strProcessName = strProcessName.TrimEnd(" ".ToCharArray());
					obAStrProcessNames.Add(strProcessName);

					// Starts after "pid: ". The trims and the cut at the first space below leave
					// "1234".
					string strPID = line.Substring(index+5, line.Length-index-6);
					strPID = strPID.TrimStart(" ".ToCharArray());
					strPID = strPID.TrimEnd(" ".ToCharArray());
					strPID = strPID.Substring(0,strPID.IndexOf(" "));
					obAStrPIDs.Add(strPID);

					// The file name is whatever follows the last ": ", here "C:\w\a.txt". The
					// drive colon in "C:\" is not followed by a space, so it does not match.
					int indexOfFilename = line.LastIndexOf(": ")+2;
					string strFilename = line.Substring(indexOfFilename,line.Length-indexOfFilename);
					
					obAStrFileNames.Add(strFilename);
				}
			}

		}

		/// <summary>
		/// Builds a "year.MM.dd_HH.mm.ss.fff" stamp with manual zero padding. For example, month 3
		/// becomes "03" and millisecond 7 becomes "007", because both 100 and 10 checks add a "0".
		/// </summary>
		public static string GenerateTimeBasedFilename()
		{
			return	DateTime.Now.Year + "." +
					(DateTime.Now.Month<10 ? "0" : "")+
					DateTime.Now.Month + "." +
					(DateTime.Now.Day<10 ? "0" : "")+
					DateTime.Now.Day + "_" +
					(DateTime.Now.Hour<10 ? "0" : "")+
					DateTime.Now.Hour + "." +
					(DateTime.Now.Minute<10 ? "0" : "")+
					DateTime.Now.Minute + "." +
					(DateTime.Now.Second<10 ? "0" : "")+
					DateTime.Now.Second + "." +
					(DateTime.Now.Millisecond<100 ? "0" : "")+
					(DateTime.Now.Millisecond<10 ? "0" : "")+
					DateTime.Now.Millisecond;
		}

		/// <summary>
		/// Expects "HIVE/sub/key/ValueName", with either slash style. The first segment selects the
		/// hive, the middle becomes the subkey, and the last segment is the value name. Any hive
		/// name not listed falls back to HKEY_USERS. The key is opened read-only.
		/// </summary>
		public static string GetFromRegistry(string strFullPath, out rageStatus obStatus)
		{
			strFullPath = strFullPath.Replace('\\','/');

			int indexSlash = strFullPath.IndexOf("/");
			int indexLastSlash = strFullPath.LastIndexOf("/");

			// Example: "HKEY_CURRENT_USER/Software/A/B/Name" gives hive "HKEY_CURRENT_USER",
			// subkey "Software\A\B" and value name "Name".
			string hive_name = strFullPath.Substring(0, indexSlash);
			string sub_key = strFullPath.Substring(indexSlash+1, indexLastSlash-indexSlash-1);
			string value_name = strFullPath.Substring(indexLastSlash+1, strFullPath.Length-indexLastSlash-1);
			sub_key = sub_key.Replace("/","\\");

			RegistryKey rk;
			// Hive names are matched exactly and case-sensitively, so a lowercase hive name takes
			// the fallback branch.
			if (hive_name=="HKEY_CLASSES_ROOT")
			{
				rk = Registry.ClassesRoot.OpenSubKey(sub_key);
			}
			else if (hive_name=="HKEY_CURRENT_CONFIG")
			{
				rk = Registry.CurrentConfig.OpenSubKey(sub_key);
			}
			else if (hive_name=="HKEY_CURRENT_USER")
			{
				rk = Registry.CurrentUser.OpenSubKey(sub_key);
			}
			else if (hive_name=="HKEY_LOCAL_MACHINE")
			{
				rk = Registry.LocalMachine.OpenSubKey(sub_key);
			}
			else
			{
				rk = Registry.Users.OpenSubKey(sub_key);
			}

			string strValue = "";
			if (rk!=null)
			{
				obStatus = new rageStatus();
				// Expects a string value. GetValue returns null for an absent value name, so null
				// is returned while the status still reports success.
				strValue = (string)rk.GetValue( value_name );
				rk.Close();
			}
			else
			{
				obStatus = new rageStatus("Unable to find registry key "+strFullPath);
			}

			return strValue;
		}
		
		/// <summary>
		/// Cleans a string of 'bad' characters so it can be used as a file or folder name
		/// </summary>
		/// <param name="strBadString">string to be made Ok</param>
		/// <returns>cleaned string</returns>
		public static string CleanStringOfBadCharacters(string strBadString)
		{
			// Replaces each of * ? < > " | with '_' and keeps every other character, e.g. "a?b*"
			// becomes "a_b_". Slashes and colons pass through, so a whole path keeps its
			// structure.
			string clean_string = "";
			char current;
			foreach(char c in strBadString)
			{
				current = c;
				switch(current)
				{
					case '*':
					case '?':
					case '<':
					case '>':
					case '"':
					case '|':
						clean_string += "_";
						break;
					default:
						clean_string += current;
						break;
				}
			}

			return clean_string;
		}
		
		/// <summary>
		/// Lists both trees recursively and matches files by their path relative to each root,
		/// compared case-insensitively. The relative path is the full path minus the root string,
		/// so "c:\x\sub\f.txt" under "c:\x" gives "\sub\f.txt". Files present in both are split by
		/// last-write time into same, newer-in-one and newer-in-two. Unmatched files go to the
		/// only-in lists. Each match is a nested scan, so the cost grows with the product of the
		/// two file counts.
		/// </summary>
		public static void CompareFolders(string strFolderOne, string strFolderTwo, out List<string> obAStrFilesOnlyExistInFolderOne, out List<string> obAStrFilesOnlyExistInFolderTwo, out List<string> obAStrFilesExistInBothButNewerInFolderOne, out List<string> obAStrFilesExistInBothButNewerInFolderTwo, out List<string> obAStrFilesSameInBoth)
		{
			List<string> strAFilesInFolderOne = GetFilesAsStringList(strFolderOne, "*");
			List<string> strAFilesInFolderTwo = GetFilesAsStringList(strFolderTwo, "*");

			obAStrFilesOnlyExistInFolderOne = new List<string>();
			obAStrFilesOnlyExistInFolderTwo = new List<string>();
			obAStrFilesExistInBothButNewerInFolderOne = new List<string>();
			obAStrFilesExistInBothButNewerInFolderTwo = new List<string>();
			obAStrFilesSameInBoth = new List<string>();

			foreach(string strFileInFolderOne in strAFilesInFolderOne)
			{
				// This assumes every listed path starts with strFolderOne exactly as given, which
				// holds because GetFilesAsStringList builds its paths from that string.
				string str_file_in_folder_one_postfix = strFileInFolderOne.Substring(strFolderOne.Length, strFileInFolderOne.Length-strFolderOne.Length);
				string str_file_in_folder_one_postfix_lower = str_file_in_folder_one_postfix.ToLower();
				bool bFoundSameFileInFolderTwo = false;
				foreach(string strFileInFolderTwo in strAFilesInFolderTwo)
				{
					string str_file_in_folder_two_postfix = strFileInFolderTwo.Substring(strFolderTwo.Length, strFileInFolderTwo.Length-strFolderTwo.Length);
					string str_file_in_folder_two_postfix_lower = str_file_in_folder_two_postfix.ToLower();

					if (str_file_in_folder_one_postfix_lower==str_file_in_folder_two_postfix_lower)
					{
						bFoundSameFileInFolderTwo = true;
						break;
					}
				}

				if (bFoundSameFileInFolderTwo)
				{
					DateTime obDateTimeFileFolderOne = File.GetLastWriteTime(strFileInFolderOne);
					DateTime obDateTimeFileFolderTwo = File.GetLastWriteTime(strFolderTwo+"/"+str_file_in_folder_one_postfix_lower);
					// CompareTo returns zero only for identical timestamps; any difference at all
					// files the pair under one of the newer lists.
					int nCompare = obDateTimeFileFolderOne.CompareTo(obDateTimeFileFolderTwo);

					if (nCompare==0)
						obAStrFilesSameInBoth.Add(str_file_in_folder_one_postfix);
					else if (nCompare>0)
						obAStrFilesExistInBothButNewerInFolderOne.Add(str_file_in_folder_one_postfix);
					else if (nCompare<0)
						obAStrFilesExistInBothButNewerInFolderTwo.Add(str_file_in_folder_one_postfix);
				}
				else
					obAStrFilesOnlyExistInFolderOne.Add(str_file_in_folder_one_postfix);
			}

			// This second pass only fills the only-in-folder-two list, because files present in
			// both were already classified in the first pass.
			foreach(string strFileInFolderTwo in strAFilesInFolderTwo)
			{
				string str_file_in_folder_two_postfix = strFileInFolderTwo.Substring(strFolderTwo.Length, strFileInFolderTwo.Length-strFolderTwo.Length);
				string str_file_in_folder_two_postfix_lower = str_file_in_folder_two_postfix.ToLower();
				bool bFoundSameFileInFolderOne = false;
				foreach(string strFileInFolderOne in strAFilesInFolderOne)
				{
					string str_file_in_folder_one_postfix = strFileInFolderOne.Substring(strFolderOne.Length, strFileInFolderOne.Length-strFolderOne.Length);
					string str_file_in_folder_one_postfix_lower = str_file_in_folder_one_postfix.ToLower();

					if (str_file_in_folder_two_postfix_lower==str_file_in_folder_one_postfix_lower)
					{
						bFoundSameFileInFolderOne = true;
						break;
					}
				}

				if (!bFoundSameFileInFolderOne)
					obAStrFilesOnlyExistInFolderTwo.Add(str_file_in_folder_two_postfix);
			}
		}

		/// <summary>
		/// Applies the same attributes to every file in a tree, or to a single file when given a
		/// file path. Folders themselves keep their own attributes.
		/// </summary>
		public static void SetAttributes(string strPathToChangeAttributes, System.IO.FileAttributes obFileAttributes)
		{
			if (Directory.Exists(strPathToChangeAttributes))
			{
				string[] directories = Directory.GetDirectories(strPathToChangeAttributes, "*");
				foreach (string directory in directories) 
				{
					SetAttributes(directory, obFileAttributes);
				}
				string[] files = Directory.GetFiles(strPathToChangeAttributes, "*");
				foreach (string file in files) 
				{
					SetAttributes(file, obFileAttributes);
				}
			}

			if (File.Exists(strPathToChangeAttributes))
			{
				File.SetAttributes(strPathToChangeAttributes, obFileAttributes);
			}
		}

		/// <summary>
		/// Recursively find the size in bytes of a folder
		/// </summary>
		/// <param name="d">Folder</param>
		/// <returns>size in bytes</returns>
		public static long GetFolderSizeInBytes(DirectoryInfo d) 
		{    
			// Sums file lengths here and in every subfolder. Only a file whose Length throws is
			// skipped; errors from listing a folder still propagate.
			long Size = 0;    
			// Add file sizes.    
			FileInfo[] fis = d.GetFiles();    
			foreach (FileInfo fi in fis) 
			{    
				try
				{
					Size += fi.Length;    
				}
				catch
				{
					//ignore inaccessable files
				}
			}    
			// Add subdirectory sizes.    
			DirectoryInfo[] dis = d.GetDirectories();    
			foreach (DirectoryInfo di in dis) 
			{        
				Size += GetFolderSizeInBytes(di);    
			}    
			return Size;  
		}

		/// <summary>
		/// Recursively find the size in bytes of a folder
		/// </summary>
		/// <param name="strFolderPathAndFileName">Path of Folder</param>
		/// <returns>size in bytes</returns>
		public static long GetFolderSizeInBytes(string strFolderPathAndFileName)
		{
			DirectoryInfo obDirectoryInfo = new DirectoryInfo(strFolderPathAndFileName);
			return GetFolderSizeInBytes(obDirectoryInfo);
		}
		
		/// <summary>
		/// Syncs one folder with another. This is done recursively.
		/// </summary>
		/// <param name="obSourceFolder">Source folder</param>
		/// <param name="obDestFolder">Destination folder</param>
		private static void SyncFoldersRecursively(DirectoryInfo obSourceFolder, DirectoryInfo obDestFolder, bool bDeleteDestFilesNotInSourceFolder)
		{
			// The managed fallback for syncing. It creates the destination, optionally removes
			// destination entries with no same-named source entry, recurses into subfolders and
			// then copies files. A file is copied when it is missing from the destination or older
			// there. A destination file newer than the source is kept, whatever flags
			// SyncFolderAdvanced received.
			if (!obDestFolder.Exists)
			{
				obDestFolder.Create();
			}

			//I do the deleting first so that 'deleting' a folder that is actually a file will delete the file and allow me to copy across a folder
			if (bDeleteDestFilesNotInSourceFolder)
			{
				//remove destination files that don't exist in source
				FileInfo[] dst_files = obDestFolder.GetFiles();
				foreach( FileInfo dst_file in dst_files)
				{
					// Matching is by name only, so a destination file is kept whenever the source
					// has a file of that name.
					FileInfo src_file = new FileInfo(obSourceFolder.FullName+"/"+dst_file.Name);
					if (!src_file.Exists)
					{
						Console.WriteLine("Delete : "+dst_file.FullName);
						dst_file.Delete();
					}
				}

				//remove destination folders that don't exist in source
				DirectoryInfo[] dst_directories = obDestFolder.GetDirectories();
				foreach( DirectoryInfo dst_directory in dst_directories)
				{
					DirectoryInfo src_directory = new DirectoryInfo(obSourceFolder.FullName+"/"+dst_directory.Name);
					if (!src_directory.Exists)
					{
						Console.WriteLine("Delete : "+dst_directory.FullName);
						dst_directory.Delete(true);
					}
				}
			}

			//recursively duplicate each folders for copying files into
			DirectoryInfo[] source_folders = obSourceFolder.GetDirectories();
			// Subfolders are synced before this folder's files; each recursive call creates its
			// destination folder.
			foreach(DirectoryInfo source_folder in source_folders)
			{
				string full_destination_folder_name = obDestFolder.FullName+"/"+source_folder.Name;
				SyncFoldersRecursively(source_folder, new DirectoryInfo(full_destination_folder_name), bDeleteDestFilesNotInSourceFolder);
			}

			FileInfo[] source_files = obSourceFolder.GetFiles();
			foreach (FileInfo source_file in source_files)
			{
				bool bCopy = false;
				FileInfo destination_file = new FileInfo(obDestFolder.FullName+"/"+source_file.Name);
				if (destination_file.Exists)
				{
					if (destination_file.LastWriteTime<source_file.LastWriteTime)
					{
						Console.WriteLine("Copying "+source_file.FullName+" to "+destination_file.FullName+" because their times are different "+source_file.LastWriteTime+" and "+destination_file.LastWriteTime);
						bCopy = true;
					}
				}
				else
				{
					Console.WriteLine("Copying "+source_file.FullName+" to "+destination_file.FullName+" because it doesn't exist in destination folder");
					bCopy = true;
				}

				if (bCopy)
				{
					// FileInfo.Delete does nothing for a missing file, and CopyTo without
					// overwrite needs the target gone.
					destination_file.Delete();
					source_file.CopyTo(destination_file.FullName);
				}
			}
		}
		
		/// <summary>
		/// Syncs one folder with another
		/// </summary>
		/// <param name="obSourceFolder">Source folder</param>
		/// <param name="obDestFolder">Destination folder</param>
		/// <param name="bDeleteDestFilesNotInSourceFolder">
		/// If true then anything already in the destination folder not present in the source folder will be
		/// removed from the destination folder.
		/// This leads to a full sync of the two folders.
		/// </param>
		private static void SyncFoldersWithRoboCopy(DirectoryInfo obSourceFolder, DirectoryInfo obDestFolder, bool bDeleteDestFilesNotInSourceFolder, bool bMakeOlderDestFilesMatchSourceFiles, bool bMakeNewerDestFilesMatchSourceFiles)
		{
			if (!obDestFolder.Exists)
			{
				obDestFolder.Create();
			}

			rageStatus obStatus;
			rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
			obExecuteCommand.Command = "robocopy";
			// /E copies subfolders, including empty ones; /NDL and /NP keep the output to file
			// lines, without folder names or progress percentages.
			obExecuteCommand.Arguments = "/E /NDL /NP ";
			// /PURGE removes destination entries absent from the source. /XN skips source files
			// newer than the destination copy, leaving older destination files as they are. /XO
			// skips source files older than the destination copy, leaving newer destination files
			// as they are.
			if (bDeleteDestFilesNotInSourceFolder) obExecuteCommand.Arguments += " /PURGE ";
			if (!bMakeOlderDestFilesMatchSourceFiles) obExecuteCommand.Arguments += " /XN ";
			if (!bMakeNewerDestFilesMatchSourceFiles) obExecuteCommand.Arguments += " /XO ";
			// Both paths are quoted, switched to backslashes and stripped of any trailing
			// backslash, since a backslash before the closing quote would escape it on the command
			// line. For example, "c:/a/b/" becomes "c:\a\b" inside quotes.
			obExecuteCommand.Arguments += "\""+obSourceFolder.FullName.Replace('/','\\').TrimEnd('\\')+"\" \""+obDestFolder.FullName.Replace('/','\\').TrimEnd('\\')+"\"";
			obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
			obExecuteCommand.LogToHtmlFile = false;
			obExecuteCommand.RemoveLog = true;
			obExecuteCommand.UseBusySpinner = false;
			obExecuteCommand.EchoToConsole = true;
			System.Console.WriteLine(obExecuteCommand.GetDosCommand());
			obExecuteCommand.Execute(out obStatus);

			// A failed robocopy run is only printed; the caller gets no status.
			if (!obStatus.Success())
			{
				Console.WriteLine(obStatus.ErrorString);
			}
		}

		/// <summary>
		/// Syncs one folder with another.
		/// </summary>
		/// <param name="obSourceFolder">Source folder</param>
		/// <param name="obDestFolder">Destination folder</param>
		/// <param name="bDeleteDestFilesNotInSourceFolder">
		/// If true then anything already in the destination folder not present in the source folder will be
		/// removed from the destination folder.
		/// This leads to a full sync of the two folders.
		/// </param>
		public static void SyncFolderAdvanced(DirectoryInfo obSourceFolder, DirectoryInfo obDestFolder, bool bDeleteDestFilesNotInSourceFolder, bool bMakeOlderDestFilesMatchSourceFiles, bool bMakeNewerDestFilesMatchSourceFiles)
		{
			// A missing source leaves the destination untouched, and no destination folder is
			// created.
			if (!obSourceFolder.Exists)
			{
				return;
			}

			rageStatus obStatus;
			// Runs robocopy once with no arguments as a probe; its exit code decides which sync
			// path follows.
			rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
			obExecuteCommand.Command = "robocopy";
			obExecuteCommand.Arguments = "";
			obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
			obExecuteCommand.LogToHtmlFile = false;
			obExecuteCommand.RemoveLog = true;
			obExecuteCommand.UseBusySpinner = false;
			obExecuteCommand.EchoToConsole = false;
			obExecuteCommand.Execute(out obStatus);

			// Exit code 16 selects the robocopy sync with all three flags. Any other result falls
			// back to SyncFoldersRecursively, which ignores the two file-age flags.
			if (obExecuteCommand.GetExitCode()==16)
			{
				SyncFoldersWithRoboCopy(obSourceFolder, obDestFolder, bDeleteDestFilesNotInSourceFolder, bMakeOlderDestFilesMatchSourceFiles, bMakeNewerDestFilesMatchSourceFiles);
			}
			else
			{
				SyncFoldersRecursively(obSourceFolder, obDestFolder, bDeleteDestFilesNotInSourceFolder);
			}
		}

		/// <summary>
		/// Syncs one folder with another.
		/// </summary>
		/// <param name="obSourceFolder">Source folder</param>
		/// <param name="obDestFolder">Destination folder</param>
		/// <param name="bDeleteDestFilesNotInSourceFolder">
		/// If true then anything already in the destination folder not present in the source folder will be
		/// removed from the destination folder.
		/// This leads to a full sync of the two folders.
		/// </param>
		public static void SyncFolder(DirectoryInfo obSourceFolder, DirectoryInfo obDestFolder, bool bDeleteDestFilesNotInSourceFolder)
		{
			// Passes true for both file-age flags, so on the robocopy path destination files older
			// or newer than the source are replaced.
			SyncFolderAdvanced(obSourceFolder, obDestFolder, bDeleteDestFilesNotInSourceFolder, true, true);
		}

		/// <summary>
		/// Syncs one folder with another.
		/// </summary>
		/// <param name="strSourceFolder">Source folder</param>
		/// <param name="strDestFolder">Destination folder</param>
		/// <param name="bDeleteDestFilesNotInSourceFolder">
		/// If true then anything already in the destination folder not present in the source folder will be
		/// removed from the destination folder.
		/// This leads to a full sync of the two folders.
		/// </param>
		public static void SyncFolder(string strSourceFolder, string strDestFolder, bool bDeleteDestFilesNotInSourceFolder)
		{
			SyncFolder(new DirectoryInfo(strSourceFolder), new DirectoryInfo(strDestFolder), bDeleteDestFilesNotInSourceFolder);
		}

		/// <summary>
		/// Syncs one folder with another.
		/// </summary>
		/// <param name="strSourceFolder">Source folder</param>
		/// <param name="strDestFolder">Destination folder</param>
		/// <param name="bDeleteDestFilesNotInSourceFolder">
		/// If true then anything already in the destination folder not present in the source folder will be
		/// removed from the destination folder.
		/// This leads to a full sync of the two folders.
		/// </param>
		public static void SyncFolderAdvanced(string strSourceFolder, string strDestFolder, bool bDeleteDestFilesNotInSourceFolder, bool bMakeOlderDestFilesMatchSourceFiles, bool bMakeNewerDestFilesMatchSourceFiles)
		{
			SyncFolderAdvanced(new DirectoryInfo(strSourceFolder), new DirectoryInfo(strDestFolder), bDeleteDestFilesNotInSourceFolder, bMakeOlderDestFilesMatchSourceFiles, bMakeNewerDestFilesMatchSourceFiles);
		}

		/// <summary>
		///     <para>Gets the filename of the user.config file of most recently used version
		///     of the current application assuming it has been built with Visual Studio 2013
		///     or later.</para>
		/// </summary>
		/// <param name="applicationName">Name of the application as built by Visual Studio.</param>
		/// <returns>The full filename of the most recent user.config file</returns>
		public static string GetRageApplicationUserConfigFilename(string applicationName)
		{
			// The company folder name comes from the entry assembly's company attribute, with
			// spaces turned into underscores; otherwise this default is used.
			string Company = "Solvitra_Games";
			AssemblyCompanyAttribute CompanyAssemblyAttributes = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
			if ( CompanyAssemblyAttributes != null )
			{
				Company = CompanyAssemblyAttributes.Company.Replace( ' ', '_' );
			}

			// Takes the parent of TEMP and appends "Application Data". For example,
			// "C:\U\AppData\Local\Temp" resolves to "C:\U\AppData\Local\Application Data".
			string UserDataRootDirectory = Path.GetFullPath(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "..\\Application Data"));
			string CompanyDataRootDirectory = Path.Combine(UserDataRootDirectory, Company);

			// A missing company folder returns null, the same as finding no user.config at all.
			if (!Directory.Exists(CompanyDataRootDirectory))
			{
				return null;
			}

			// Folder names are matched by prefix, so "Tool" matches both "Tool" and "Tool_x". Each
			// match's subfolders are the candidate version folders.
			string[] ApplicationWithVersionDirectories = Directory.GetDirectories(CompanyDataRootDirectory, String.Format("{0}*", applicationName));

			List<string> VersionedDataDirectories = new List<string> ();
			foreach (string ApplicationDataRootDirectory in ApplicationWithVersionDirectories)
			{
				VersionedDataDirectories.AddRange(Directory.GetDirectories(ApplicationDataRootDirectory));
			}

			// sort and find the most recent.
			VersionedDataDirectories.Sort(CompareApplicationUserConfigDirectories);

			// Find the most recent directory that contains a user.config file
			for (int nDirectoryIdx = VersionedDataDirectories.Count - 1; nDirectoryIdx >= 0; nDirectoryIdx--)
			{
				string UserConfigFile = Path.Combine(VersionedDataDirectories[nDirectoryIdx], "user.config");
				if (File.Exists(UserConfigFile))
				{
					return UserConfigFile;
				}
			}

			return null;
		}

		/// <summary>
		/// Orders by the final path segment only, as a version number where both segments are
		/// one, so "10.0" sorts after "9.0", and by plain string comparison otherwise.
		/// </summary>
		private static int CompareApplicationUserConfigDirectories(string a, string b)
		{
			// Only '\' counts as a separator here, which fits the backslash paths
			// Directory.GetDirectories returns on Windows.
			int LastSlashA = a.LastIndexOf('\\');
			int LastSlashB = b.LastIndexOf('\\');
			string versionStringA = a.Substring(LastSlashA + 1);
			string versionStringB = b.Substring(LastSlashB + 1);
			Version versionA, versionB;
			if (Version.TryParse(versionStringA, out versionA) && Version.TryParse(versionStringB, out versionB))
			{
				return versionA.CompareTo(versionB);
			}
			// Used when either segment fails to parse as a version; the string comparison follows
			// the current culture.
			return versionStringA.CompareTo(versionStringB);
		}
	}
	#endregion
}
