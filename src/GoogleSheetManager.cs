/*
 * Appends rows of strings to named tabs of one Google spreadsheet through a service-account
 * SheetsService built once in the singleton's constructor. AddRow first reads the spreadsheet to
 * check for the tab, adds the tab with a batch update if it is absent, and then appends the
 * values. Credentials come from a JSON text asset deserialized into GoolgCredential.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Newtonsoft.Json;
using UnityEngine;

public class GoogleSheetManager
{

    private static GoogleSheetManager _instance;
    public static GoogleSheetManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GoogleSheetManager();
            }
            return _instance;
        }
    }

    private const string SPREAD_ID = "YOUR_SPREADSHEET_ID";
    private SheetsService sheetService;


    private GoogleSheetManager()
    {
        // The service is built here once, so the credential asset must be loadable before Instance
        // is first read.
        sheetService = OpenSheet();
    }

    public async Task AddRow(string sheetName, string[] values)
    {
        var exist = await CheckSheetExist(sheetName);
        if (!exist)
        {
            await CreateSheet(sheetName);
        }
        
        // Appending at A1 lets the Sheets API find the table that starts there and write below its
        // last row instead of overwriting A1.
        string range = sheetName + "!A1";
        var valueRange = new ValueRange();
        valueRange.Range = range;
        valueRange.Values = new List<IList<object>> { values };
        var request = sheetService.Spreadsheets.Values.Append(valueRange, SPREAD_ID, range);
        // USER_ENTERED makes Sheets parse each string as if it were typed, so numbers and formulas
        // are converted rather than stored as plain text.
        request.ValueInputOption = SpreadsheetsResource.ValuesResource.AppendRequest.ValueInputOptionEnum.USERENTERED;

        var responese = await request.ExecuteAsync();
        Debug.Log(responese.Updates.UpdatedRange);
    }

    private async Task<bool> CheckSheetExist(string sheetName)
    {
        Spreadsheet sheet = await sheetService.Spreadsheets.Get(SPREAD_ID).ExecuteAsync();
        var sheetList = sheet.Sheets;

        // Titles are compared exactly, so the result is true when at least one tab has that name.
        return sheetList.Where(s => s.Properties.Title == sheetName).Count() > 0;
    }

    private async Task CreateSheet(string sheetName)
    {
        AddSheetRequest request = new AddSheetRequest();
        request.Properties = new SheetProperties();
        request.Properties.Title = sheetName;

        BatchUpdateSpreadsheetRequest busRequest = new BatchUpdateSpreadsheetRequest();
        busRequest.Requests = new List<Request>()
        {
            new Request() { AddSheet = request}
        };

        await sheetService.Spreadsheets.BatchUpdate(busRequest, SPREAD_ID).ExecuteAsync();
    }

    private SheetsService OpenSheet()
    {
        string[] scope = { SheetsService.Scope.Spreadsheets };

        // The asset must hold service-account JSON, because its client_email and private_key are
        // used below.
        string cred = Resources.Load<TextAsset>("API/ixrobex-maestro-credential").text;
        GoolgCredential gCred = JsonConvert.DeserializeObject<GoolgCredential>(cred);

        ServiceAccountCredential.Initializer initializer = new ServiceAccountCredential.Initializer(gCred.client_email)
        {
            Scopes = scope
        };

        ServiceAccountCredential credential = new ServiceAccountCredential(initializer.FromPrivateKey(gCred.private_key));

        return new SheetsService(new BaseClientService.Initializer()
        {
            HttpClientInitializer = credential,
            ApplicationName = Application.productName
        });
    }
}

/// <summary>
/// The field names mirror the keys of a service-account key file so Json.NET maps them directly,
/// and only client_email and private_key are read here.
/// </summary>
public class GoolgCredential
{
    public string type;
    public string project_id;
    public string private_key_id;
    public string private_key;
    public string client_email;
    public string client_id;
    public string auth_uri;
    public string token_uri;
    public string auth_provider_x509_cert_url;
    public string client_x509_cert_url;
}
