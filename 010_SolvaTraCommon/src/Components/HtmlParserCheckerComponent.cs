/*
 * Component named "HtmlParserCheckerComponent" whose InitializeAsync, Dispose and timer callback
 * have empty bodies, so creating, initializing or disposing it has no effect.
 */
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Components
{
    public sealed class HtmlParserCheckerComponent : ComponentBase
    {    
        private System.Threading.Timer _checkUpdatesTimer;

        public override void InitializeAsync()
        {
        }

        public override string Name
        {
            get { return "HtmlParserCheckerComponent"; }
        }

        #region IComponent Implementation

        public override void Dispose()
        {
        }

        private void OnCheckUpdatesTimerTick(object state)
        {
        }

        #endregion
    }
}
