/*
 * Lists conflicting slides in a PowerPoint task pane, with the conflict list held in static state
 * that every pane instance reads. SetConflicts stores the array, then raises OnConflictsSet when
 * it has entries or OnSetTaskPaneVisibility(false) when it is empty or null. Each pane reloads its
 * list from that shared array whenever its visibility changes.
 */
using System;
using System.Windows.Forms;
using AddinExpress.PP;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace IxriVia.TaskPanes.PPT
{
    /// <summary>
    /// PowerPoint pane listing the slides whose online version conflicts with the local one.
    /// </summary>
    public class PowerPointConflictsTaskPane : ADXPowerPointTaskPane
    {
        /// <summary>One conflicting slide.</summary>
        public class Conflict
        {
            public Conflict(int slideIndex, string description)
            {
                SlideIndex = slideIndex;
                Description = description;
            }

            public int SlideIndex { get; private set; }
            public string Description { get; private set; }

            public override string ToString()
            {
                // The ListBox shows items by ToString, so slide 3 with "Title changed" appears as
                // "3: Title changed".
                return SlideIndex + ": " + Description;
            }
        }

        /// <summary>
        /// Starts empty rather than null so the AddRange at refill never receives null.
        /// </summary>
        private static Conflict[] currentConflicts = new Conflict[0];
        private readonly ListBox conflictsList;

        public static event Action<PowerPoint.Presentation, Conflict[]> OnConflictsSet;
        public static event Action<bool> OnSetTaskPaneVisibility;

        public PowerPointConflictsTaskPane()
        {
            Text = "Conflicts";
            conflictsList = new ListBox { Dock = DockStyle.Fill };
            Controls.Add(conflictsList);
            // Refilling on each visibility change lets a pane created earlier show conflicts set
            // later.
            VisibleChanged += (sender, e) =>
            {
                conflictsList.Items.Clear();
                conflictsList.Items.AddRange(currentConflicts);
            };
        }

        /// <summary>
        /// A merge found these conflicts in the presentation: the pane shows them (none hides it).
        /// </summary>
        public static void SetConflicts(PowerPoint.Presentation presentation, Conflict[] conflicts)
        {
            // A null array counts as no conflicts and hides the pane.
            currentConflicts = conflicts ?? new Conflict[0];
            if (currentConflicts.Length > 0)
            {
                OnConflictsSet?.Invoke(presentation, currentConflicts);
            }
            else
            {
                OnSetTaskPaneVisibility?.Invoke(false);
            }
        }
    }
}
