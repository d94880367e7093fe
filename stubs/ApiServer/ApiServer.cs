// Stands in for the cloud REST API that the app reaches through ApiManager (the Retrofit services
// I*ApiService, bodies and answers in the app's encrypted envelope) and through plain downloads of
// the file URLs it hands out. It signs in against the seeded accounts, keeps what the app uploads
// and answers later downloads from what it holds. It listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ApiServer
{
    /// <summary>
    /// Fields that hold a file the server hands out; stored relative ("files/..."), answered as URLs.
    /// </summary>
    private static readonly string[] URL_FIELDS = { "file_path", "description_media", "team_logo", "site_logo" };

    private readonly string dataFolder;
    private readonly int port;
    private JObject seed;
    private Store store;
    private WebApplication app;

    /// <summary>
    /// The value for the app's setting KINMAS_API_URL, known once Start has run (port 0 picks a
    /// free port).
    /// </summary>
    public string BaseUrl { get; private set; }

    /// <summary>
    /// The app version that sign-in names as the latest; the seed's version once Start has run.
    /// </summary>
    public string Version { get; set; }

    public ApiServer(string dataFolder, int port)
    {
        this.dataFolder = dataFolder;
        this.port = port;
    }

    /// <summary>
    /// On a first start (no data.json in the data folder) the tables and files of the seed are
    /// taken over.
    /// </summary>
    public void Start()
    {
        CyptoUtil.Init();
        string seedFolder = Path.Combine(AppContext.BaseDirectory, "seed");
        seed = JObject.Parse(File.ReadAllText(Path.Combine(seedFolder, "seed.json")));
        if (!File.Exists(Path.Combine(dataFolder, "data.json")))
        {
            foreach (string file in Directory.GetFiles(Path.Combine(seedFolder, "files"), "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dataFolder, Path.GetRelativePath(seedFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
        Directory.CreateDirectory(dataFolder);
        store = new Store(dataFolder, (JObject)seed["tables"]);
        Version = (string)seed["version"];

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        builder.Logging.ClearProviders();
        app = builder.Build();
        MapRoutes();
        app.StartAsync().GetAwaiter().GetResult();
        BaseUrl = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
    }

    public void Stop()
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits until the process is asked to end (Ctrl+C, SIGTERM), then stops the server.
    /// </summary>
    public void WaitForShutdown()
    {
        app.WaitForShutdown();
    }

    private void MapRoutes()
    {
        // auth and member
        Map("POST", "auth/signin", false, SignIn);
        Map("POST", "auth/refresh", false, Refresh);
        Map("POST", "member/temporary-password", false, c => (object)(FindAccount(c.Body) as Failure) ?? new JObject());
        Map("GET", "member", true, c => (object)store.Find("member_info", m => (string)m["member_id"] == c.Member) ?? new Failure(404));
        Map("GET", "member/site/{sid}", true, c => MembersOf("site_member_info", "site_id", c.Route("sid")));
        Map("GET", "member/team/{tid}", true, c => MembersOf("team_member_info", "team_id", c.Route("tid")));

        // site and team
        Map("GET", "site/{sid}", true, c => One("site_info", "site_id", c.Route("sid")));
        Map("GET", "site/{sid}/member", true, c => List("site_member_info", "site_id", c.Route("sid")));
        Map("PATCH", "site/{sid}/member/version", true, UpdateMemberVersion);
        Map("GET", "team/{tid}", true, c => One("team_info", "team_id", c.Route("tid")));
        Map("GET", "team/{tid}/member", true, c => List("team_member_info", "team_id", c.Route("tid")));
        Map("GET", "team/{tid}/record", true, c => List("member_record_file", "team_id", c.Route("tid")));
        Map("GET", "team/{tid}/record/detail", true, c => List("member_record_file_detail", "team_id", c.Route("tid")));
        Map("GET", "team/{tid}/record/evaluation", true, c => List("member_evaluation_record", "team_id", c.Route("tid")));
        Map("GET", "team/{tid}/record/human/behaviors", true, c => List("human_behaviors_record", "team_id", c.Route("tid")));
        Map("GET", "team/{tid}/record/report", true, c => List("report_record", "team_id", c.Route("tid")));

        // reference data and site exercises (the team in the tid query sees everything of its site)
        Map("GET", "reference/init-pose", true, c => new JArray(store.Where("initial_pose", r => true)));
        Map("GET", "reference/angle-configuration/{sid}", true, c => List("angle_configuration", "site_id", c.Route("sid")));
        Map("GET", "site/{sid}/exercise", true, c => List("site_exercise_info", "site_id", c.Route("sid")));
        Map("POST", "site/exercise/info", true, c => Keep("site_exercise_info", c.Body));
        Map("PUT", "site/exercise/info", true, c => Keep("site_exercise_info", c.Body));
        Map("GET", "site/{sid}/exercise/detail", true, c => List("site_exercise_info_detail", "site_id", c.Route("sid")));
        Map("POST", "site/exercise/detail", true, c => Upload("site_exercise_info_detail", c, false));
        Map("PUT", "site/exercise/detail", true, c => Upload("site_exercise_info_detail", c, false));
        Map("GET", "site/{sid}/exercise/eval-standard", true, c => List("site_exercise_info_evaluation_standard", "site_id", c.Route("sid")));
        Map("GET", "site/{sid}/exercise/eval-standard-l", true, c => List("site_exercise_info_evaluation_standard_level", "site_id", c.Route("sid")));
        Map("GET", "site/{sid}/exercise/eval-comments", true, c => List("site_exercise_info_evaluation_comments", "site_id", c.Route("sid")));
        Map("GET", "site/{sid}/class", true, c => List("site_class_info", "site_id", c.Route("sid")));
        Map("GET", "site/{sid}/class/exercise", true, c => List("site_class_info_exercise", "site_id", c.Route("sid")));

        // the signed-in member's records
        Map("GET", "record/file", true, c => List("member_record_file", "member_id", c.Member));
        Map("POST", "record/file", true, c => Add("member_record_file", c.Body));
        Map("DELETE", "record/file/{rfid}", true, DeleteRecordFile);
        Map("GET", "record/detail", true, c => List("member_record_file_detail", "member_id", c.Member));
        Map("GET", "record/detail/{record_id}", true, c => List("member_record_file_detail", "record_file_id", c.Route("record_id")));
        Map("POST", "record/detail", true, c => Upload("member_record_file_detail", c, true));
        Map("GET", "record/evaluation", true, c => List("member_evaluation_record", "member_id", c.Member));
        Map("POST", "record/evaluation", true, c => Keep("member_evaluation_record", c.Body));
        Map("GET", "device", true, c => List("device_info", "member_id", c.Member));
        Map("POST", "device", true, c => Keep("device_info", c.Body));
        Map("PUT", "device", true, c => Keep("device_info", c.Body));
        Map("GET", "device/version/all", true, c => new JArray(store.Where("device_version", r => true)));
        Map("GET", "human/behaviors/type", true, c => new JArray(store.Where("human_behaviors_type", r => true)));
        Map("GET", "human/behaviors/level", true, c => new JArray(store.Where("human_behaviors_level", r => true)));
        Map("GET", "human/behaviors/record", true, c => List("human_behaviors_record", "member_id", c.Member));
        Map("POST", "human/behaviors/record", true, c => Keep("human_behaviors_record", c.Body));
        Map("GET", "report/record", true, c => List("report_record", "member_id", c.Member));
        Map("POST", "report/record", true, c => Keep("report_record", c.Body));

        // plain downloads of the files handed out (firmware, uploaded record and exercise files)
        app.MapGet("files/{**path}", async ctx =>
        {
            string file = Path.Combine(dataFolder, ctx.Request.Path.Value.TrimStart('/'));
            if (!File.Exists(file))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength = new FileInfo(file).Length;
            await ctx.Response.SendFileAsync(file);
        });
    }

    /// <summary>
    /// Reads the request (the bearer of an issued, unexpired token; the envelope body or the form
    /// of a multipart upload), runs the handler and writes its answer: a row or list in the
    /// envelope, or a Failure's status and plain body.
    /// </summary>
    private void Map(string method, string pattern, bool signedIn, Func<Call, object> handler)
    {
        app.MapMethods(pattern, new[] { method }, async ctx =>
        {
            var call = new Call { Context = ctx };
            if (signedIn)
            {
                string access = ctx.Request.Headers.Authorization.ToString();
                call.Token = store.Find("token", t => (string)t["access_token"] == access && (long)t["expires_in"] > KinmasUtil.GetNowTotalSeconds());
                if (call.Token == null)
                {
                    ctx.Response.StatusCode = 401;
                    return;
                }
            }
            if (ctx.Request.HasFormContentType)
            {
                call.Form = await ctx.Request.ReadFormAsync();
            }
            else if (method != "GET" && method != "DELETE")
            {
                call.Body = Decode(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
            }

            object answer = handler(call);
            if (answer is Failure failure)
            {
                ctx.Response.StatusCode = failure.Status;
                await ctx.Response.WriteAsync(failure.Body);
                return;
            }
            ctx.Response.ContentType = "text/plain";
            await ctx.Response.WriteAsync(CyptoUtil.AESEncrypt(Out((JToken)answer).ToString(Formatting.None)));
        });
    }

    /// <summary>
    /// Takes the app's envelope {"data": ciphertext}.
    /// </summary>
    private static JObject Decode(string text)
    {
        return JObject.Parse(CyptoUtil.AESDecrypt((string)JObject.Parse(text)["data"]));
    }

    /// <summary>
    /// A copy of the answer whose stored file fields ("files/...") are download URLs on this server.
    /// </summary>
    private JToken Out(JToken answer)
    {
        JToken copy = answer.DeepClone();
        foreach (JObject row in copy is JArray ? copy.Children<JObject>() : (IEnumerable<JObject>)new[] { (JObject)copy })
        {
            foreach (string field in URL_FIELDS)
            {
                if (((string)row[field])?.StartsWith("files/") == true)
                {
                    row[field] = BaseUrl + (string)row[field];
                }
            }
        }
        return copy;
    }

    private object SignIn(Call call)
    {
        object account = FindAccount(call.Body);
        if (account is Failure)
        {
            return account;
        }
        JObject row = (JObject)account;
        if ((string)row["password"] != Hash((string)call.Body["password"]))
        {
            return new Failure(404, "2");
        }
        // A team group's member gets the team and its site; a site group's member the site alone.
        bool inTeam = row["team_id"] != null;
        string siteId = inTeam ? (string)store.Find("team_info", t => (string)t["team_id"] == (string)row["team_id"])["site_id"] : (string)row["site_id"];
        var token = new JObject
        {
            ["access_token"] = Guid.NewGuid().ToString("N"),
            ["refresh_token"] = Guid.NewGuid().ToString("N"),
            ["expires_in"] = KinmasUtil.GetNowTotalSeconds() + (long)seed["token_lifetime"],
            ["member_id"] = row["member_id"],
            ["site_id"] = siteId,
            ["team_id"] = inTeam ? (string)row["team_id"] : "",
            ["member_identity"] = row["member_identity"],
        };
        store.Put("token", token);
        return new JObject
        {
            ["token"] = TokenOf(token),
            ["site_id"] = token["site_id"],
            ["team_id"] = token["team_id"],
            ["member_identity"] = token["member_identity"],
            ["version"] = Version,
        };
    }

    /// <summary>
    /// The group row (team_member_info or site_member_info) of the body's group_name and email.
    /// Failures carry the body the app reads: "1" for the group, "2" for the account.
    /// </summary>
    private object FindAccount(JObject body)
    {
        string group = (string)body["group_name"];
        JObject team = store.Find("team_info", t => (string)t["team_name"] == group);
        JObject site = store.Find("site_info", s => (string)s["site_name"] == group);
        if (team == null && site == null)
        {
            return new Failure(404, "1");
        }
        JObject member = store.Find("member_info", m => (string)m["email"] == (string)body["email"]);
        if (member == null)
        {
            return new Failure(404, "2");
        }
        JObject row = team != null
            ? store.Find("team_member_info", r => (string)r["team_id"] == (string)team["team_id"] && (string)r["member_id"] == (string)member["member_id"])
            : store.Find("site_member_info", r => (string)r["site_id"] == (string)site["site_id"] && (string)r["member_id"] == (string)member["member_id"]);
        return (object)row ?? new Failure(403, "1");
    }

    private object Refresh(Call call)
    {
        JObject old = store.Remove("token", t => (string)t["refresh_token"] == (string)call.Body["refresh_token"] && (string)t["member_id"] == (string)call.Body["member_id"]).FirstOrDefault();
        if (old == null)
        {
            return new Failure(401);
        }
        old["access_token"] = Guid.NewGuid().ToString("N");
        old["refresh_token"] = Guid.NewGuid().ToString("N");
        old["expires_in"] = KinmasUtil.GetNowTotalSeconds() + (long)seed["token_lifetime"];
        store.Put("token", old);
        return TokenOf(old);
    }

    private static JObject TokenOf(JObject token)
    {
        return new JObject { ["access_token"] = token["access_token"], ["refresh_token"] = token["refresh_token"], ["expires_in"] = token["expires_in"] };
    }

    /// <summary>
    /// Sets app_version on the member's rows of the site and of the site's teams (the app sends its
    /// team members' versions through this route too).
    /// </summary>
    private object UpdateMemberVersion(Call call)
    {
        string sid = call.Route("sid");
        string member = (string)call.Body["member_id"];
        var teams = store.Where("team_info", t => (string)t["site_id"] == sid).Select(t => (string)t["team_id"]).ToList();
        var rows = new JArray();
        foreach (var (table, match) in new (string, Func<JObject, bool>)[]
        {
            ("site_member_info", r => (string)r["site_id"] == sid),
            ("team_member_info", r => teams.Contains((string)r["team_id"])),
        })
        {
            foreach (JObject row in store.Where(table, r => match(r) && (string)r["member_id"] == member))
            {
                row["app_version"] = call.Body["app_version"];
                store.Put(table, row);
                rows.Add(row);
            }
        }
        return rows;
    }

    private object DeleteRecordFile(Call call)
    {
        Func<JObject, bool> match = r => (string)r["member_id"] == call.Member && (string)r["record_file_id"] == call.Route("rfid");
        JObject record = store.Remove("member_record_file", match).FirstOrDefault();
        if (record == null)
        {
            return new Failure(404);
        }
        foreach (JObject detail in store.Remove("member_record_file_detail", match))
        {
            File.Delete(Path.Combine(dataFolder, (string)detail["file_path"]));
        }
        return record;
    }

    /// <summary>
    /// Stores the uploaded file under files/&lt;new id&gt;/&lt;file_name as sent&gt; and the metadata row
    /// with that file_path, the same file_name and the file's size.
    /// </summary>
    private object Upload(string table, Call call, bool conflict)
    {
        JObject row = Decode(call.Form["metadata"].ToString());
        if (conflict && store.Contains(table, row))
        {
            return new Failure(409);
        }
        IFormFile file = call.Form.Files.First(f => f.Name != "metadata");
        string path = "files/" + Guid.NewGuid().ToString("N") + "/" + (string)row["file_name"];
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dataFolder, path)));
        using (var stream = File.Create(Path.Combine(dataFolder, path)))
        {
            file.CopyTo(stream);
        }
        row["file_path"] = path;
        row["file_size"] = file.Length;
        return Keep(table, row);
    }

    /// <summary>
    /// Stores an uploaded row, replacing one with the same key. What the server holds is synced, so
    /// its action_flag is 0 (ActionEnum.Origin) when it is downloaded again.
    /// </summary>
    private JObject Keep(string table, JObject row)
    {
        row["action_flag"] = 0;
        store.Put(table, row);
        return row;
    }

    /// <summary>
    /// Like Keep, but answers 409 for a row that is already held.
    /// </summary>
    private object Add(string table, JObject row)
    {
        row["action_flag"] = 0;
        return store.Insert(table, row) ? row : new Failure(409);
    }

    private JArray List(string table, string column, string value)
    {
        return new JArray(store.Where(table, r => (string)r[column] == value));
    }

    private object One(string table, string column, string value)
    {
        return (object)store.Find(table, r => (string)r[column] == value) ?? new Failure(404);
    }

    private JArray MembersOf(string table, string column, string value)
    {
        var ids = store.Where(table, r => (string)r[column] == value).Select(r => (string)r["member_id"]).ToList();
        return new JArray(store.Where("member_info", m => ids.Contains((string)m["member_id"])));
    }

    /// <summary>
    /// Passwords are held as the hex SHA-256 of the password.
    /// </summary>
    private static string Hash(string password)
    {
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
    }

    private class Call
    {
        public HttpContext Context;
        public JObject Token;
        public JObject Body;
        public IFormCollection Form;

        public string Member => (string)Token["member_id"];

        public string Route(string name)
        {
            return (string)Context.Request.RouteValues[name];
        }
    }

    private class Failure
    {
        public readonly int Status;
        public readonly string Body;

        public Failure(int status, string body = "")
        {
            Status = status;
            Body = body;
        }
    }
}
