/*
 * Animates a console spinner by backspacing one character and writing the next of four frames from
 * a shared static index. Because the index advances before writing, the first call shows the
 * second frame.
 */
using System;

namespace rageUsefulCSharpToolClasses
{
    public class rageTextBasedBusyIcon
    {
        private static string[] m_astrSpinningText = { "-", "\\", "|", "/" };
        
        private static int m_iCurrentPosInSpin = 0;

        public static void Print()
        {
            m_iCurrentPosInSpin++;
            m_iCurrentPosInSpin %= m_astrSpinningText.Length;

            // Manually backspace the cusor
            Console.Write("\b");
            Console.Write(m_astrSpinningText[m_iCurrentPosInSpin]);
        }
    }
}
