// Stand-in for the game's server, in memory: answers the game's form posts (/php/*.php) and the tutorial
// video on 127.0.0.1, from the data loaded out of data.json. Not the real server's code: written from the
// game's requests (LoginMenuController, OptionsBehaviour, Database). No mail leaves: each is written to stdout.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace GameServer
{
    public class Server
    {
        // The game's ServerResponseCode, as the numbers it reads.
        enum Code { Ok, BadRequest, BadArgumentFormat, NeedMailConfirm, InvalidPassword, UnknownEmail, ExistingEmail,
            DatabaseException, UnexpectedError, NotAllowedDomain, InvalidReferral, CredentialException }

        class Agency { public int agencyId; public string agencyName, domain; }
        class User
        {
            public int userId, userAvatar, agencyId, referralId, numSponsored;
            public string userName, userEmail, userPass, referralCode, tokenCode, resetKey;
            public bool confirmed;
        }
        class City { public int cityId, userId, points, debits, credits; public string cityName; }
        class Client { public int clientId, clientAvatar; public string clientName, clientDescription, clientType, clientJob; }
        class Equipment { public int equipmentId; public string equipmentName, equipmentDescription, equipmentTypeName, clientType; }
        class ClientEquipment { public int clientId, equipmentId; public string question, reply; }
        class Pick { public int cityId, clientId, equipmentId; }   // a selected equipment or an asked question of a city
        class Score { public int userId, gameId, score, reward; }
        class Data
        {
            public List<Agency> agencies; public List<User> users; public List<City> cities; public List<Client> clients;
            public List<Equipment> equipments; public List<ClientEquipment> clientsEquipments;
            public List<Pick> selectedEquipments, askedQuestions; public List<Score> miniGameScores;
        }
        class SaveData { public City city; public Pick[] selectedEquipments, askedQuestions; public Score[] miniGameScores; }

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowReadingFromString, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        // An mp4 holding only its 'ftyp' header: the tutorial video's placeholder.
        static readonly byte[] BlankVideo = Encoding.Latin1.GetBytes("\0\0\0\u0018ftypisom\0\0\u0002\0isommp41");

        readonly Data _data;
        HttpListener _listener;
        Thread _thread;
        int _port;

        public event Action<string> MailSent;

        public Server(string dataPath)
        {
            _data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataPath), Json);
        }

        public void Start(int port)
        {
            _port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            _thread.Join();
            _listener = null;
        }

        // One request at a time, so the data needs no lock.
        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + e);
                    try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            var f = HttpUtility.ParseQueryString(req.HttpMethod == "POST" ? new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd() : req.Url.Query);
            Console.Error.WriteLine("GameServer: " + req.HttpMethod + " " + path + " [" + string.Join(", ", f.AllKeys) + "]");
            int status = 200;
            string type = "application/json; charset=utf-8";
            object body;
            switch (path)
            {
                case "/php/index.php": body = Login(f); break;
                case "/php/signup.php": body = Signup(f); break;
                case "/php/fpass.php":
                    body = Recover(f);
                    if (req.HttpMethod == "GET") type = "text/plain; charset=utf-8";
                    break;
                case "/php/sendmail.php": body = SendMail(f); break;
                case "/php/query.php": body = Query(f); break;
                case "/php/confirm.php":
                    type = "text/plain; charset=utf-8";
                    var user = UserById(f["userId"]);
                    if (user != null && f["key"] == user.tokenCode)
                    {
                        user.confirmed = true;
                        body = "Ton adresse mail est confirmée, tu peux te connecter au jeu.";
                    }
                    else { status = 400; body = "Lien de confirmation invalide."; }
                    break;
                case "/movies/tutorial.mp4": type = "video/mp4"; body = BlankVideo; break;
                default: status = 404; type = "text/plain"; body = "Not found"; break;
            }
            var bytes = body as byte[] ?? Encoding.UTF8.GetBytes((string)body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // The form endpoints' answer, read by the game's ServerResponse: data as key/value pairs.
        static string Reply(Code code, string message, params (string key, string value)[] data)
        {
            return JsonSerializer.Serialize(new { code = (int)code, message, data = data.Select(d => new { d.key, d.value }) }, Json);
        }

        static string Md5(string s)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
        }

        static bool IsEmail(string s)
        {
            return Regex.IsMatch(s ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        User UserByEmail(string email)
        {
            return _data.users.FirstOrDefault(u => string.Equals(u.userEmail, (email ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        User UserById(string id)
        {
            return _data.users.FirstOrDefault(u => u.userId.ToString() == id);
        }

        void Mail(string to, string subject, string text)
        {
            string mail = "À : " + to + "\nObjet : " + subject + "\n\n" + text;
            Console.WriteLine("=== mail ===\n" + mail + "\n=== fin du mail ===");
            MailSent?.Invoke(mail);
        }

        void SendConfirmation(User u)
        {
            Mail(u.userEmail, "Confirme ton adresse mail", "Bonjour " + u.userName + ",\nPour confirmer ton adresse, ouvre ce lien :\n"
                + "http://127.0.0.1:" + _port + "/php/confirm.php?userId=" + u.userId + "&key=" + u.tokenCode + "\n");
        }

        string Login(NameValueCollection f)
        {
            if (f["btn-login"] == null) return Reply(Code.BadRequest, "Requête invalide");
            var u = UserByEmail(f["userEmail"]);
            if (u == null) return Reply(Code.UnknownEmail, "Adresse mail inconnue");
            // The game sends the md5 with encrypted-password=1; a plain password (by hand) is hashed here.
            string pass = f["encrypted-password"] == "1" ? f["userPass"] : Md5(f["userPass"] ?? "");
            if (!string.Equals(u.userPass, pass, StringComparison.OrdinalIgnoreCase)) return Reply(Code.InvalidPassword, "Mot de passe incorrect");
            if (!u.confirmed) return Reply(Code.NeedMailConfirm, "Confirme d'abord ton adresse avec le lien reçu par mail");
            var a = _data.agencies.First(x => x.agencyId == u.agencyId);
            return Reply(Code.Ok, "Bienvenue " + u.userName + " !", ("userId", u.userId.ToString()), ("userName", u.userName),
                ("userEmail", u.userEmail), ("userAvatar", u.userAvatar.ToString()), ("agencyId", a.agencyId.ToString()),
                ("agencyName", a.agencyName), ("referralId", u.referralId.ToString()), ("referralCode", u.referralCode),
                ("tokenCode", u.tokenCode), ("numSponsored", u.numSponsored.ToString()));
        }

        string Signup(NameValueCollection f)
        {
            string email = (f["userEmail"] ?? "").Trim();
            if (f["btn-resend"] != null)
            {
                var r = UserByEmail(email);
                if (r == null) return Reply(Code.UnknownEmail, "Adresse mail inconnue");
                if (r.confirmed) return Reply(Code.Ok, "Ton adresse mail est déjà confirmée");
                SendConfirmation(r);
                return Reply(Code.Ok, "Le mail de confirmation t'a été renvoyé");
            }
            if (f["btn-signup"] == null) return Reply(Code.BadRequest, "Requête invalide");
            if (!IsEmail(email) || string.IsNullOrEmpty(f["userPass"])) return Reply(Code.BadArgumentFormat, "Adresse mail ou mot de passe invalide");
            if (UserByEmail(email) != null) return Reply(Code.ExistingEmail, "Cette adresse mail a déjà un compte");
            var agency = _data.agencies.FirstOrDefault(a => email.EndsWith("@" + a.domain, StringComparison.OrdinalIgnoreCase));
            if (agency == null) return Reply(Code.NotAllowedDomain, "Utilise l'adresse mail de ton agence");
            string code = (f["referralCode"] ?? "").Trim();
            var sponsor = _data.users.FirstOrDefault(u => code != "" && string.Equals(u.referralCode, code, StringComparison.OrdinalIgnoreCase));
            if (code != "" && sponsor == null) return Reply(Code.InvalidReferral, "Code de parrainage inconnu");

            string referralCode;
            do referralCode = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 6);
            while (_data.users.Any(u => u.referralCode == referralCode));
            string name = (f["userName"] ?? "").Trim();
            var user = new User
            {
                userId = _data.users.Max(u => u.userId) + 1, userName = name != "" ? name : email.Split('@')[0],
                userEmail = email, userPass = f["encrypted-password"] == "1" ? f["userPass"] : Md5(f["userPass"]),
                agencyId = agency.agencyId, referralId = sponsor?.userId ?? 0, referralCode = referralCode,
                tokenCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant()
            };
            _data.users.Add(user);
            if (sponsor != null)
            {
                // The sponsor's referral bonus goes into its city's credits (ScoringBehaviour takes it out of the capital).
                sponsor.numSponsored++;
                foreach (var c in _data.cities.Where(c => c.userId == sponsor.userId).Take(1)) c.credits += 100;
            }
            SendConfirmation(user);
            return Reply(Code.Ok, "Ton compte est créé ! Confirme ton adresse avec le lien reçu par mail",
                ("userName", user.userName), ("userEmail", user.userEmail), ("referralName", sponsor?.userName ?? ""));
        }

        // The mail holds a link; opening it (GET with the key) sets a new password and shows it.
        string Recover(NameValueCollection f)
        {
            var u = UserById(f["userId"]);
            if (f["key"] != null)
            {
                if (u == null || u.resetKey == null || f["key"] != u.resetKey) return "Lien de récupération invalide.";
                string pass = "Passe" + RandomNumberGenerator.GetInt32(1000, 10000);
                u.userPass = Md5(pass);
                u.resetKey = null;
                return "Ton nouveau mot de passe : " + pass;
            }
            if (f["btn-submit"] == null) return Reply(Code.BadRequest, "Requête invalide");
            u = UserByEmail(f["userEmail"]);
            if (u == null) return Reply(Code.UnknownEmail, "Adresse mail inconnue");
            u.resetKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
            Mail(u.userEmail, "Ton mot de passe", "Bonjour " + u.userName + ",\nPour recevoir un nouveau mot de passe, ouvre ce lien :\n"
                + "http://127.0.0.1:" + _port + "/php/fpass.php?userId=" + u.userId + "&key=" + u.resetKey + "\n");
            return Reply(Code.Ok, "Un lien pour changer ton mot de passe t'a été envoyé par mail");
        }

        string SendMail(NameValueCollection f)
        {
            var u = UserById(f["userId"]);
            if (u == null || f["tokenCode"] != u.tokenCode) return Reply(Code.CredentialException, "Session invalide, reconnecte-toi");
            string email = (f["email"] ?? "").Trim();
            if (!IsEmail(email)) return Reply(Code.BadArgumentFormat, "Adresse mail invalide");
            string agency = _data.agencies.First(a => a.agencyId == u.agencyId).agencyName;
            if (f["btn-send-invite"] != null)
            {
                Mail(email, u.userName + " t'invite à jouer", "Bonjour,\n" + u.userName + " (" + agency + ") t'invite à construire ta ville.\n"
                    + "Inscris-toi avec son code de parrainage : " + u.referralCode + "\n");
                return Reply(Code.Ok, "Invitation envoyée à " + email);
            }
            if (f["btn-send-offers"] != null)
            {
                Mail(email, "Les offres de l'" + agency, "Bonjour " + u.userName + ",\nTon conseiller de l'" + agency + " te présentera ses offres très bientôt.\n");
                return Reply(Code.Ok, "Ta demande d'offres est envoyée");
            }
            return Reply(Code.BadRequest, "Requête invalide");
        }

        // query.php: rows in the shape of QueryGetResponse<T>, writes in the shape of QuerySetResponse.
        string Query(NameValueCollection f)
        {
            int I(string key) => int.TryParse(f[key], out int v) ? v : -1;
            var scores = from c in _data.cities
                         join u in _data.users on c.userId equals u.userId
                         orderby c.credits + c.points descending
                         select new { u.userName, c.cityName, u.userId, u.agencyId, c.cityId, score = c.credits + c.points };
            object rows;
            if (f["query-get-clients"] != null) rows = _data.clients;
            else if (f["query-get-city"] != null) rows = _data.cities.Where(c => c.userId == I("userId"));
            else if (f["query-get-equipments"] != null) rows = _data.equipments;
            else if (f["query-get-clientsequipments"] != null) rows = _data.clientsEquipments;
            else if (f["query-get-selectedequipments"] != null) rows = _data.selectedEquipments.Where(p => p.cityId == I("cityId"));
            else if (f["query-get-askedquestions"] != null) rows = _data.askedQuestions.Where(p => p.cityId == I("cityId"));
            else if (f["query-get-scores"] != null) rows = scores.Where(s => f["agencyId"] == null || s.agencyId == I("agencyId"));
            else if (f["query-get-mgscoresmax"] != null)
                rows = from s in _data.miniGameScores.Where(s => s.gameId == I("gameId")).OrderByDescending(s => s.score).Take(1)
                       join u in _data.users on s.userId equals u.userId
                       join a in _data.agencies on u.agencyId equals a.agencyId
                       select new { u.userName, a.agencyName, s.userId, s.gameId, a.agencyId, s.score, s.reward };
            else if (f["query-add-city"] != null) return AddCity(UserById(f["userId"]), (f["cityName"] ?? "").Trim(), I("userAvatar"));
            else if (f["query-save-city"] != null) return SaveCity(f["data"]);
            else return JsonSerializer.Serialize(new { error = "Requête inconnue" }, Json);
            return JsonSerializer.Serialize(new { rows }, Json);
        }

        string AddCity(User u, string cityName, int avatar)
        {
            if (u == null || cityName.Length < 3) return JsonSerializer.Serialize(new { error = "Joueur inconnu ou nom de ville trop court" }, Json);
            if (avatar > 0) u.userAvatar = avatar;
            // The credits the game gives a new city (150, and 50 more when sponsored).
            var city = new City { cityId = _data.cities.Select(c => c.cityId).DefaultIfEmpty().Max() + 1, cityName = cityName,
                                  userId = u.userId, credits = u.referralId > 0 ? 200 : 150 };
            _data.cities.Add(city);
            return JsonSerializer.Serialize(new { numRows = 1, lastInsertId = city.cityId }, Json);
        }

        string SaveCity(string data)
        {
            SaveData save = null;
            try { save = JsonSerializer.Deserialize<SaveData>(data ?? "", Json); } catch (JsonException) { }
            int index = save?.city == null ? -1 : _data.cities.FindIndex(c => c.cityId == save.city.cityId);
            if (index < 0) return JsonSerializer.Serialize(new { error = "Ville inconnue" }, Json);
            int cityId = save.city.cityId;
            save.city.userId = _data.cities[index].userId;
            _data.cities[index] = save.city;
            _data.selectedEquipments.RemoveAll(p => p.cityId == cityId);
            _data.askedQuestions.RemoveAll(p => p.cityId == cityId);
            var picks = (save.selectedEquipments ?? new Pick[0]).Concat(save.askedQuestions ?? new Pick[0]).ToList();
            picks.ForEach(p => p.cityId = cityId);
            _data.selectedEquipments.AddRange(save.selectedEquipments ?? new Pick[0]);
            _data.askedQuestions.AddRange(save.askedQuestions ?? new Pick[0]);
            // The game sends all its scores of the session at each save: those already kept are skipped.
            var scores = (save.miniGameScores ?? new Score[0]).Where(s => !_data.miniGameScores.Any(o =>
                o.userId == s.userId && o.gameId == s.gameId && o.score == s.score && o.reward == s.reward)).ToList();
            _data.miniGameScores.AddRange(scores);
            return JsonSerializer.Serialize(new { numRows = 1 + picks.Count + scores.Count, lastInsertId = cityId }, Json);
        }
    }
}
