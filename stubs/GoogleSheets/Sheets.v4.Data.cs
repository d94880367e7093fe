// Stands in for the Google Sheets API's data types (Google.Apis.Sheets.v4.Data) that the app
// sends and reads.
using System.Collections.Generic;

namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet
    {
        public IList<Sheet> Sheets { get; set; }
    }

    public class Sheet
    {
        public SheetProperties Properties { get; set; }
    }

    public class SheetProperties
    {
        public string Title { get; set; }
    }

    public class BatchUpdateSpreadsheetRequest
    {
        public IList<Request> Requests { get; set; }
    }

    public class Request
    {
        public AddSheetRequest AddSheet { get; set; }
    }

    public class AddSheetRequest
    {
        public SheetProperties Properties { get; set; }
    }

    public class ValueRange
    {
        public string Range { get; set; }

        public IList<IList<object>> Values { get; set; }
    }

    public class AppendValuesResponse
    {
        public UpdateValuesResponse Updates { get; set; }
    }

    public class UpdateValuesResponse
    {
        /// <summary>
        /// The cells that were written, in A1 notation (e.g. 'Sheet 1'!A3:F3).
        /// </summary>
        public string UpdatedRange { get; set; }
    }
}
