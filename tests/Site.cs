/*
 * Gives tests a browser-like client for the site at localhost:8080 and direct access to its MySQL
 * database. Each Site instance owns a CookieContainer handed to its HttpClient, so a sign-in lasts
 * for that instance only. Every request blocks until done and comes back as a Page holding status,
 * final path and body. The static helpers open a new connection per call from the MELSAVEL
 * connection string and bind @0, @1, ... by position. LastMailTo reads the .eml files found in the
 * site's App_Data mail folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MySql.Data.MySqlClient;

namespace MELSAVEL.Tests
{
    /// <summary>A visitor of the running site, with its own cookies, and the database behind it.</summary>
    public class Site
    {
        public const string Url = "http://localhost:8080";
        public const string AdminEmail = "admin@example.com", AdminPassword = "hockey2026";
        /// <summary>
        /// Found by going two levels up from the test binaries' folder into src, so it depends on
        /// where the build output lands.
        /// </summary>
        public static readonly string MailFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "src", "App_Data", "mail");

        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient client;

        public Site()
        {
            // The handler follows redirects by default, so each Page reflects the last page in the
            // chain.
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies });
        }

        public static Site Admin()
        {
            var site = new Site();
            site.SignIn(AdminEmail, AdminPassword);
            return site;
        }

        /// <summary>Signs in; returns the page it ends on.</summary>
        public Page SignIn(string email, string password, bool remember = false)
        {
            return Post("/profile/sign-in", "email", email, "password", password, "remember", remember ? "on" : "");
        }

        public Page Get(string path)
        {
            return send(new HttpRequestMessage(HttpMethod.Get, Url + path));
        }

        /// <summary>Posts a form of name, value pairs from the page <paramref name="referer"/>, as a browser does.</summary>
        public Page PostFrom(string referer, string path, params string[] fields)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url + path);
            var pairs = new List<KeyValuePair<string, string>>();
            // Fields alternate name then value; an odd count throws when reading the last fields[i
            // + 1].
            for (int i = 0; i < fields.Length; i += 2) pairs.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            request.Content = new FormUrlEncodedContent(pairs);
            // Sent as Referer, which pages that redirect back to the form's page can use.
            request.Headers.Referrer = new Uri(Url + referer);
            return send(request);
        }

        public Page Post(string path, params string[] fields)
        {
            // The form counts as posted from its own path.
            return PostFrom(path, path, fields);
        }

        public Page PostJson(string path, string json)
        {
            return send(new HttpRequestMessage(HttpMethod.Post, Url + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }

        private Page send(HttpRequestMessage request)
        {
            // RequestMessage is the last request after redirects, so its path is where the visitor
            // ended up.
            using (var response = client.SendAsync(request).Result)
                return new Page((int)response.StatusCode, response.RequestMessage.RequestUri.AbsolutePath, response.Content.ReadAsStringAsync().Result);
        }

        public static void Sql(string sql, params object[] values)
        {
            // A new connection for each call, closed by the using block, so no transaction spans
            // calls.
            using (var connection = new MySqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MELSAVEL"].ConnectionString))
            {
                connection.Open();
                command(connection, sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>The first column of the first row, as text; null when there is no row.</summary>
        public static string Scalar(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MELSAVEL"].ConnectionString))
            {
                connection.Open();
                var value = command(connection, sql, values).ExecuteScalar();
                // Booleans come back as "True" or "False", as the tests compare them.
                return value == null || value == DBNull.Value ? null : Convert.ToString(value);
            }
        }

        public static int Insert(string sql, params object[] values)
        {
            // The id is read from the SELECT appended to the insert; int.Parse throws if that
            // comes back null.
            return int.Parse(Scalar(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        /// <summary>A command whose @0, @1, ... are the values.</summary>
        private static MySqlCommand command(MySqlConnection connection, string sql, object[] values)
        {
            var cmd = new MySqlCommand(sql, connection);
            // Value i becomes parameter @i, so placeholders in sql must use those names.
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@" + i, values[i]);
            return cmd;
        }

        /// <summary>The text of the newest mail to an address, or null.</summary>
        public static string LastMailTo(string email)
        {
            // Files are sorted oldest to newest, so LastOrDefault picks the newest match. The
            // match is a substring test on "To: ", so an address that begins another also matches.
            return Directory.Exists(MailFolder) ? new DirectoryInfo(MailFolder).GetFiles("*.eml").OrderBy(f => f.LastWriteTimeUtc)
                .Select(f => File.ReadAllText(f.FullName)).LastOrDefault(m => m.Contains("To: " + email)) : null;
        }

        /// <summary>A unique name for data that a test sets up.</summary>
        public static string Unique(string name)
        {
            // Takes the first 8 hex digits of a new GUID, so "casey" gets 8 more characters.
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }

    public class Page
    {
        public readonly int Status;
        public readonly string Path, Html;

        public Page(int status, string path, string html)
        {
            Status = status;
            Path = path;
            Html = html;
        }

        /// <summary>The page's text without tags, spaces squeezed.</summary>
        public string Text
        {
            // Tags become spaces before entities are decoded, then whitespace runs collapse, so
            // "<td>2</td><td>1</td>" reads " 2 1 " and a table row can be matched as one string.
            get { return System.Text.RegularExpressions.Regex.Replace(WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(Html, "<[^>]*>", " ")), @"\s+", " "); }
        }
    }
}
