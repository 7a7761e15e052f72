using Microsoft.Win32;

namespace rage {
    public class audRegistrySettings {

        public audRegistrySettings()
        {
            // This reads the 64-bit or 32-bit view depending on the bitness of the process. A
            // missing key is reported through RegistryRead instead of an exception.
            var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\Solvitra Games\\\\RAGE Audio\\\\Build Manager");
            if (key != null)
            {
                // The cast throws if the AssetManagerType value is missing (null) or is not a
                // DWORD.
                this.AssetManagerType = (int)key.GetValue("AssetManagerType");
                this.RegistryRead = true;
            }
            else
            {
                this.RegistryRead = false;
            }
        }

        public int AssetManagerType;

        public bool RegistryRead;
    }
}
