using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.WaveBrowser.Search
{
    /// <summary>
    /// Finds the wave browser's waves whose names hold the text given (ignoring case).
    /// </summary>
    public class frmWaveSearch : WaveSearchForm
    {
        private readonly TextBox m_Name;

        public frmWaveSearch(IWaveBrowser waveBrowser) : base(waveBrowser, "Find Waves")
        {
            m_Name = AddCriterion("Name");
        }

        protected override bool Matches(WaveNode wave)
        {
            return wave.WaveName.ToUpper().Contains(m_Name.Text.ToUpper());
        }
    }
}
