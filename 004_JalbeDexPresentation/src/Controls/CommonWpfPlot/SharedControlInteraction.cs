/*
 * Lazily creates one shared instance that lets controls store and read the spreadsheet interaction
 * that was last recorded.
 */
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot
{
    public class SharedControlInteraction
    {
        public static SharedControlInteraction Instance()
        {
            instance ??= new SharedControlInteraction();

            return instance;
        }

        /// <summary>
        /// Stays null until some caller assigns it.
        /// </summary>
        public BaseSpreadsheetInteraction? LastSpreadsheetInteraction { get; set; }

        #region Private

        private static SharedControlInteraction instance = null!;

        #endregion
    }
}
