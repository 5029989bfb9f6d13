// The merge engine's files name the merge-model types without importing their namespaces.
global using WorkbookSessions;
global using WorksheetModel;
global using CellAddresses;
global using ShapeItems;
global using IxriVia.Merge.Excel.DevData;
