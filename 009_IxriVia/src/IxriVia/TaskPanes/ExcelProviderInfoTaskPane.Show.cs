namespace IxriVia.TaskPanes
{
	using AddinExpress.XL;

	public partial class ExcelProviderInfoTaskPane
	{
		/// <summary>
		/// The bar follows the active workbook each time the pane is about to show.
		/// </summary>
		private void ExcelProviderInfo_ADXBeforeTaskPaneShow(object sender, ADXBeforeTaskPaneShowEventArgs e)
		{
			this.serviceInfoBar.AttachDocument(((Microsoft.Office.Interop.Excel._Application)this.ExcelAppObj).ActiveWorkbook);
		}
	}
}
