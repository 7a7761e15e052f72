using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.WaveBrowser.Search
{
    /// <summary>
    /// Finds the waves of the speech packs (those whose names begin with SPEECH) by voice and
    /// context, as their names hold them: a speech bank is named after its voice, and a speech
    /// wave after its context and a variation number (GENERIC_HI_01.WAV). Each text given must be
    /// found in the name (ignoring case).
    /// </summary>
    public class frmSpeechWaveSearch : WaveSearchForm
    {
        private readonly TextBox m_Voice;
        private readonly TextBox m_Context;

        public frmSpeechWaveSearch(IWaveBrowser waveBrowser) : base(waveBrowser, "Find Speech Waves")
        {
            m_Voice = AddCriterion("Voice");
            m_Context = AddCriterion("Context");
        }

        protected override bool Matches(WaveNode wave)
        {
            string context = Regex.Replace(Path.GetFileNameWithoutExtension(wave.WaveName), @"_\d+$", string.Empty);
            return wave.Bank.Pack.ToUpper().StartsWith("SPEECH")
                   && wave.Bank.BankName.ToUpper().Contains(m_Voice.Text.ToUpper())
                   && context.ToUpper().Contains(m_Context.Text.ToUpper());
        }
    }
}
