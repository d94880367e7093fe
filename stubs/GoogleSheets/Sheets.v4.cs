// Stands in for the Google Sheets API client (Google.Apis.Sheets.v4.SheetsService and its
// spreadsheets resource). No network: spreadsheets are kept in the folder that the setting
// KINMAS_SHEETS_PATH names (default <Application.persistentDataPath>/Sheets), one folder per
// spreadsheet id, one JSON file per sheet (<title>.json, an array of rows of cell values). A
// spreadsheet exists once its folder does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public static class Scope
        {
            /// <summary>
            /// The access that a credential would ask for; nothing signs in here.
            /// </summary>
            public const string Spreadsheets = "spreadsheets";
        }

        public SpreadsheetsResource Spreadsheets { get; }

        public SheetsService(Initializer initializer)
        {
            string folder = Environment.GetEnvironmentVariable("KINMAS_SHEETS_PATH") ?? Path.Combine(Application.persistentDataPath, "Sheets");
            Spreadsheets = new SpreadsheetsResource(folder);
        }
    }

    public class SpreadsheetsResource
    {
        private readonly string folder;

        internal SpreadsheetsResource(string folder)
        {
            this.folder = folder;
            Values = new ValuesResource(folder);
        }

        public ValuesResource Values { get; }

        public GetRequest Get(string spreadsheetId)
        {
            return new GetRequest(Path.Combine(folder, spreadsheetId));
        }

        public BatchUpdateRequest BatchUpdate(BatchUpdateSpreadsheetRequest body, string spreadsheetId)
        {
            return new BatchUpdateRequest(body, Path.Combine(folder, spreadsheetId));
        }

        /// <summary>
        /// Lists the spreadsheet's sheets.
        /// </summary>
        public class GetRequest
        {
            private readonly string spreadsheet;

            internal GetRequest(string spreadsheet)
            {
                this.spreadsheet = spreadsheet;
            }

            public Task<Spreadsheet> ExecuteAsync()
            {
                List<Sheet> sheets = Directory.GetFiles(spreadsheet, "*.json")
                    .Select(f => new Sheet { Properties = new SheetProperties { Title = Path.GetFileNameWithoutExtension(f) } })
                    .ToList();
                return Task.FromResult(new Spreadsheet { Sheets = sheets });
            }
        }

        /// <summary>
        /// Carries out the AddSheet requests: each creates an empty sheet; a title already taken fails.
        /// </summary>
        public class BatchUpdateRequest
        {
            private readonly BatchUpdateSpreadsheetRequest body;
            private readonly string spreadsheet;

            internal BatchUpdateRequest(BatchUpdateSpreadsheetRequest body, string spreadsheet)
            {
                this.body = body;
                this.spreadsheet = spreadsheet;
            }

            public Task ExecuteAsync()
            {
                foreach (Request request in body.Requests)
                {
                    using (StreamWriter sheet = new StreamWriter(new FileStream(SheetFile(spreadsheet, request.AddSheet.Properties.Title), FileMode.CreateNew)))
                    {
                        sheet.Write("[]");
                    }
                }
                return Task.CompletedTask;
            }
        }

        public class ValuesResource
        {
            private readonly string folder;

            internal ValuesResource(string folder)
            {
                this.folder = folder;
            }

            /// <summary>
            /// The range is "Title!A1": the rows go after the last row of the sheet's table.
            /// </summary>
            public AppendRequest Append(ValueRange body, string spreadsheetId, string range)
            {
                return new AppendRequest(body, Path.Combine(folder, spreadsheetId), range);
            }

            public class AppendRequest
            {
                public enum ValueInputOptionEnum
                {
                    USERENTERED
                }

                private readonly ValueRange body;
                private readonly string spreadsheet;
                private readonly string range;

                internal AppendRequest(ValueRange body, string spreadsheet, string range)
                {
                    this.body = body;
                    this.spreadsheet = spreadsheet;
                    this.range = range;
                }

                /// <summary>
                /// Cells are stored as they are sent, so the value input option changes nothing here.
                /// </summary>
                public ValueInputOptionEnum ValueInputOption { get; set; }

                /// <summary>
                /// Appends the rows to the sheet and answers with the range written, in A1 notation.
                /// </summary>
                public Task<AppendValuesResponse> ExecuteAsync()
                {
                    string title = range.Substring(0, range.LastIndexOf('!'));
                    string file = SheetFile(spreadsheet, title);
                    List<IList<object>> rows = JsonConvert.DeserializeObject<List<IList<object>>>(File.ReadAllText(file));
                    int first = rows.Count + 1;
                    rows.AddRange(body.Values);
                    File.WriteAllText(file, JsonConvert.SerializeObject(rows));

                    string sheet = title.All(char.IsLetterOrDigit) ? title : "'" + title.Replace("'", "''") + "'";
                    string updatedRange = sheet + "!A" + first + ":" + ColumnName(body.Values.Max(r => r.Count)) + rows.Count;
                    return Task.FromResult(new AppendValuesResponse { Updates = new UpdateValuesResponse { UpdatedRange = updatedRange } });
                }

                /// <summary>
                /// 1 is A, 26 is Z, 27 is AA.
                /// </summary>
                private static string ColumnName(int column)
                {
                    string name = "";
                    for (; column > 0; column = (column - 1) / 26)
                    {
                        name = (char)('A' + (column - 1) % 26) + name;
                    }
                    return name;
                }
            }
        }

        private static string SheetFile(string spreadsheet, string title)
        {
            return Path.Combine(spreadsheet, title + ".json");
        }
    }
}
