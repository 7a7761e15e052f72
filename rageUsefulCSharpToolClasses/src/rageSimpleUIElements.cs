using System;
using System.Windows.Forms;

namespace rageUsefulCSharpToolClasses
{
    // PURPOSE: Class to contain frequently used user interface routines.
    public class rageSimpleUIElements
    {
        // PURPOSE: Create a user interface dialog that will let the user browse for a directory.
        // PARAMS:
        //          strDescription      - The description to display to the user about what they are looking for.
        //          strStartingDir      - The directory to start the user off in.  If this is not specified, the browser
        //                                  starts in the root directory.
        // RETURNS: The selected directory, or "" if the user cancelled the browser.
        //
        public static string FolderBrowser(string strDescription, string strDefaultFolder)
        {
            // Make sure the default folder does not contain any _nasty_ slashes.
            strDefaultFolder = strDefaultFolder.Replace("/", "\\");

            // Used to select the folder
            FolderBrowserDialog obFolderDialog = new FolderBrowserDialog();

            // Set the user's default description if it isn't the empty string.
            if (strDescription != "")
            {
                // Only a non-empty description replaces the dialog's default text; a null
                // description throws before reaching here because of the Replace above.
                obFolderDialog.Description = strDescription;
            }

            // Set the starting directory if it was specified.
            if (strDefaultFolder != "")
            {
                // The folder was converted to backslashes above; an empty string leaves the dialog
                // at its own default start.
                obFolderDialog.SelectedPath = strDefaultFolder;
            }

            // Get the user to select their folder.
            DialogResult eResult = obFolderDialog.ShowDialog();

            // If the user selected a folder, return the selected path (make sure to append the slash).  If
            // not, then return the empty string.
            if (eResult == System.Windows.Forms.DialogResult.OK)
            {
                // Make sure the path contains only valid slashes.
                string strPathToReturn = obFolderDialog.SelectedPath.Replace("/", "\\");
                obFolderDialog.Dispose();

                // The returned path is backslash-separated but ends in a forward slash, for
                // example "C:\Data" becomes "C:\Data/"; callers that join paths rely on this
                // trailing separator.
                return (strPathToReturn  + "/");
            }
            else
            {
                // Cancel or any other result gives "", so callers test for the empty string rather
                // than null.
                obFolderDialog.Dispose();
                return ("");
            }
        }



        // PURPOSE: Create a user interface dialog that will let the user select a file to open.
        // PARAMS:
        //          strDescription          - The description to display to the user.
        //          strDefaultPath          - The starting path for the dialog.
        //          strFilter               - The filter for the types of files the user can select.  
        //                                      This takes the form of:
        //                                              File Description|*.extension|File Two Description|*.extension
        // RETURNS: The filename for the selected file, or the empty string if the user cancelled the dialog.
        public static string OpenFileBrowser(string strDescription, string strDefaultPath, string strFilter)
        {
            // According to the FolderBrowser function, 'Make sure the default folder does not contain any _nasty_ slashes.
            strDefaultPath = strDefaultPath.Replace("/", "\\");

            // Set up the dialog for opening the data.
            OpenFileDialog obOpenDialog = new OpenFileDialog();

            // Set the description of the dialog.
            if (strDescription != "")
            {
                // An empty description keeps the dialog's default title; the path argument must
                // not be null because Replace runs on it first.
                obOpenDialog.Title = strDescription;
            }

            // Set the default path for the dialog.
            if (strDefaultPath != "")
            {
                // The initial directory is set only when given; otherwise the dialog chooses its
                // own starting folder.
                obOpenDialog.InitialDirectory = strDefaultPath;
            }

            // Set the filter for the dialog.
            if (strFilter != "")
            {
                // Expects the "Description|*.ext" pairs format; a badly formed filter makes the
                // dialog throw.
                obOpenDialog.Filter = strFilter;
            }

            // Get the user to select their folder.
            DialogResult eResult = obOpenDialog.ShowDialog();

            // If the user selected a folder, return the selected path.  If
            // not, then return the empty string.
            if (eResult == System.Windows.Forms.DialogResult.OK)
            {
                // Make sure the path contains only valid slashes.
                string strPathToReturn = obOpenDialog.FileName.Replace("/", "\\");
                obOpenDialog.Dispose();

                // Unlike FolderBrowser, no trailing separator is added because this is a file
                // name.
                return (strPathToReturn);
            }
            else
            {
                // Empty string signals cancel.
                obOpenDialog.Dispose();
                return ("");
            }
        }

        // PURPOSE: Create a user interface dialog that will let the user select a file to save.
        // PARAMS:
        //          strDescription          - The description to display to the user.
        //          strDefaultPath          - The starting path for the dialog.
        //          strFilter               - The filter for the types of files the user can select.  
        //                                      This takes the form of:
        //                                              File Description|*.extension|File Two Description|*.extension
        // RETURNS: The filename for the selected file, or the empty string if the user cancelled the dialog.
        public static string SaveFileBrowser(string strDescription, string strDefaultPath, string strFilter)
        {
            // According to the FolderBrowser function, 'Make sure the default folder does not contain any _nasty_ slashes.
            strDefaultPath = strDefaultPath.Replace("/", "\\");

            // Set up the dialog for saving the data.
            SaveFileDialog obSaveDialog = new SaveFileDialog();

            // Set the description of the dialog.
            if (strDescription != "")
            {
                // An empty description keeps the dialog's default title.
                obSaveDialog.Title = strDescription;
            }

            // Set the default path for the dialog.
            if (strDefaultPath != "")
            {
                // The initial directory is set only when given; otherwise the dialog chooses its
                // own starting folder.
                obSaveDialog.InitialDirectory = strDefaultPath;
            }

            // Set the filter for the dialog.
            if (strFilter != "")
            {
                // The same "Description|*.ext" pairs format as OpenFileBrowser.
                obSaveDialog.Filter = strFilter;
            }

            // Get the user to select their file.
            DialogResult eResult = obSaveDialog.ShowDialog();

            // If the user selected a file, return the selected path.  If
            // not, then return the empty string.
            if (eResult == System.Windows.Forms.DialogResult.OK)
            {
                // Make sure the path contains only valid slashes.
                string strPathToReturn = obSaveDialog.FileName.Replace("/", "\\");
                obSaveDialog.Dispose();

                // The dialog may already have asked to confirm overwriting an existing file; this
                // only returns the chosen name.
                return (strPathToReturn);
            }
            else
            {
                // Empty string signals cancel.
                obSaveDialog.Dispose();
                return ("");
            }
        }

        // PURPOSE: Pop up a message box with the hugely generic title of User Error.
        // PARAMS:
        //              strErrorMessage - The error message to pop up to the user.
        // RETURNS: Nothing.
        public static void UserError(string strErrorMessage)
        {
            // Blocks until the user closes the box.
            MessageBox.Show(strErrorMessage, "rageUserError", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Modal box with a fixed "rageError" title and a single OK button.
        /// </summary>
        public static void Error(string strErrorMessage)
        {
            // Blocks until the user closes the box.
            MessageBox.Show(strErrorMessage, "rageError", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Modal box with a fixed "rageInfo" title.
        /// </summary>
        public static void Info(string strMessage)
        {
            // Blocks until the user closes the box.
            MessageBox.Show(strMessage, "rageInfo", MessageBoxButtons.OK);
        }
    }
}
