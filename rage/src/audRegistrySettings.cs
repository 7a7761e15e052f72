using Microsoft.Win32;

namespace rage {
    public class audRegistrySettings {

        public audRegistrySettings()
        {
            // This reads the 64-bit or 32-bit view depending on the bitness of the process. A
            // missing key is reported through RegistryRead instead of an exception.
            var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\Solvitra Games\\\\RAGE Audio\\\\Build Manager");
            // A missing AssetManagerType value, or one that is not a DWORD, counts as not read.
            if (key != null && key.GetValue("AssetManagerType") is int)
            {
                this.AssetManagerType = (int)key.GetValue("AssetManagerType");
                this.RegistryRead = true;
            }
            else
            {
                this.RegistryRead = false;
            }
            if (key != null)
            {
                key.Close();
            }
        }

        public int AssetManagerType;

        public bool RegistryRead;
    }
}
