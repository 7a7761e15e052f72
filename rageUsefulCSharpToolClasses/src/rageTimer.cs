using System;
using System.Collections;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// Class to time labelled stages and print the timings.
    /// </summary>
    public class rageTimer
    {
        /// <summary>
        /// The list of labels for each timer.
        /// </summary>
        private static ArrayList m_obAStrTimerLabels = new ArrayList();
        
        /// <summary>
        /// The list of timers.
        /// </summary>
        private static ArrayList m_obATimers = new ArrayList();

        /// <summary>
        /// Initialize the array.
        /// </summary>
        public rageTimer()
        {}

        /// <summary>
        /// Initialize the array.
        /// </summary>
        public static void Init()
        {
            // The two lists must be cleared together because Print pairs timer i with label i.
            m_obATimers.Clear();
            // Call this before the first AddTimer of a run; the state is static and is shared by
            // all callers.
            m_obAStrTimerLabels.Clear();
        }

        /// <summary>
        /// Add a timer.
        /// </summary>
        public static void AddTimer(string obLabel)
        {
            // Each entry records when a stage starts; a stage ends at the next entry, or at
            // Print's closing time for the last one.
            m_obATimers.Add(DateTime.Now);
            // Added in the same order as the time so the indexes of both lists stay matched.
            m_obAStrTimerLabels.Add(obLabel);
        }

        /// <summary>
        /// Print all the timers.
        /// </summary>
        public static void Print()
        {
            // Add the total time.
            m_obATimers.Add(DateTime.Now);

            // Width of the longest label, used to line up the time column.
            int iMaxLabelLength = 0;

            // Determine how long the gap needs to be.
            for (int i = 0; i < m_obAStrTimerLabels.Count; i++)
            {
                // Labels are read back as strings; a null label throws here.
                if (iMaxLabelLength < (m_obAStrTimerLabels[i] as string).Length)
                {
                    // Only the labels are measured; the "Total Time Taken :" line is not.
                    iMaxLabelLength = (m_obAStrTimerLabels[i] as string).Length;
                }
            }

            // Three spaces of padding after the longest label; for example a 10-character longest
            // label puts times at column 13.
            int iGapLength = iMaxLabelLength + 3;


            // Printing with no timers added gives just a header, an underline of 3 dashes and a
            // total line; that total line indexes an empty list and throws.
            Console.WriteLine("Timings:");

            // For each timer.
            for (int i = 0; i < m_obAStrTimerLabels.Count; i++)
            {
                // Stage i runs from time i to time i+1; the closing time added above gives the
                // last stage its end.
                string strLabel = m_obAStrTimerLabels[i] as string;

                // Labels are printed as given.
                Console.Write(strLabel);

                // Add some spaces before the printing the time.
                for (int j = strLabel.Length; j < iGapLength; j++)
                {
                    // Pads to the shared column width.
                    Console.Write(" ");
                }

                // Print the time taken.
                TimeSpan obSpan = (DateTime)m_obATimers[i + 1] - (DateTime)m_obATimers[i];
                // Seconds are printed with full precision and no rounding.
                Console.Write(obSpan.TotalSeconds);
                // No space comes before "seconds", so the text reads like "1.5seconds".
                Console.Write("seconds\n");
            }

            // Underline
            for (int j = 0; j < iGapLength; j++)
            {
                // The underline spans only the label column and does not cover the time.
                Console.Write("-");
            }
            // Line end between the stage list and the total.
            Console.Write("\n");

            // Total
            string strTotal = "Total Time Taken :";
            // The total label is longer than most stage labels and is not padded to fit; with
            // short labels it runs past the time column.
            Console.Write(strTotal);

            // Add some spaces before the printing the time.
            for (int j = strTotal.Length; j < iGapLength; j++)
            {
                // Pads only when the label is shorter than the gap.
                Console.Write(" ");
            }
            // Total is from the first start to the closing time at index Count; throws when no
            // timer was added.
            Console.Write((((DateTime)m_obATimers[m_obAStrTimerLabels.Count] - (DateTime)m_obATimers[0]).TotalSeconds));
            // Same format as the stage lines.
            Console.Write("seconds\n");

            // Get rid of the extra timer.
            m_obATimers.RemoveAt(m_obATimers.Count - 1);
        }

    }
}
