namespace rage
{
    /// <summary>
    /// Where placeholder speech is written and the character voice configuration it is made with;
    /// either path is null when its element is missing.
    /// </summary>
    public class audPlaceholderSpeechGenerationSettings
    {
        public audPlaceholderSpeechGenerationSettings(string outputPath, string characterVoiceConfigPath)
        {
            OutputPath = outputPath;
            CharacterVoiceConfigPath = characterVoiceConfigPath;
        }

        public string OutputPath { get; private set; }

        public string CharacterVoiceConfigPath { get; private set; }
    }
}
