namespace Rave.Controls.Forms.WaveBrowser
{
    /// <summary>
    /// The wave browser's tree of wave banks and waves.
    /// </summary>
    public interface IWaveEditorTreeView
    {
        /// <summary>
        /// Selects a bank, or a wave of it when wave is not null.
        /// </summary>
        void SelectNode(string bank, string wave);

        void AuditionWave(string bank, string wave);
    }
}
