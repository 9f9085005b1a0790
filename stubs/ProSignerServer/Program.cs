// Stand-in for the signing server behind 012's PSSignerAPI, called by 007_ValroTo and 009_ValroTo (the real server
// can't be had). Usage: ProSignerServer.exe <port> <data folder>. Answers POSTs on http://127.0.0.1:<port>/prosignerapi/
// with 014's message classes, read and written by 014's JSONHelper (byte[] travels as an array of numbers); a refusal
// is an HTTP 200 reply carrying its API_RETURN_CODE. Data folder: prosigner.json (API keys; crypto users with their
// pin, PFX file and layout, see README) and the PFX files, each protected by its user's pin; the server keeps its
// tokens and sessions there (tokens.txt, sessions.txt), so that all nodes started on one folder share them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using ValroTo.Utils;
using Xfinium.Pdf.DigitalSignatures;

namespace ProSignerServer
{
    class ApiKey
    {
        public string apiid;
        public string apikey;
        public bool usecompression;
    }

    class User
    {
        public string cuid;
        public string pin;
        public string pfx;
        public CRYPTO_SIGN_CONFIG_REPLY layout;
    }

    class DataFile
    {
        public List<ApiKey> apis;
        public List<User> users;
    }

    class Refused : Exception
    {
        public readonly API_RETURN_CODE Code;

        public Refused(API_RETURN_CODE code, string message) : base(message)
        {
            Code = code;
        }
    }

    class Program
    {
        const string OPEN_SESSION = API_WS_URLS.ControllerName + "/opensession";
        const string CLOSE_SESSION = API_WS_URLS.ControllerName + "/closesession";
        const string LOGOUT = API_WS_URLS.ControllerName + "/" + API_WS_URLS.LOGOUT;
        // Indexed by 014's FONT_ID.
        static readonly string[] Fonts = { BaseFont.HELVETICA, BaseFont.HELVETICA_BOLD, BaseFont.TIMES_ROMAN, BaseFont.TIMES_BOLD, BaseFont.COURIER, BaseFont.COURIER_BOLD };
        static string DataDir;

        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: ProSignerServer.exe <port> <data folder>");
                Environment.Exit(1);
            }
            DataDir = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"ProSignerServer listening on http://127.0.0.1:{args[0]}/ with {DataDir}");
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    var auth = ctx.Request.Headers["Authorization"] ?? "";
                    var bearer = auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
                    var body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    var reply = Handle(ctx.Request.Url.AbsolutePath.Trim('/'), body, bearer);
                    var bytes = Encoding.UTF8.GetBytes(reply == null ? "" : JSONHelper.ToJson(reply));
                    ctx.Response.StatusCode = reply == null ? 404 : 200;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        static object Handle(string route, string body, string bearer)
        {
            switch (route)
            {
                case API_WS_URLS.PROSIGNER_API_STATUS:
                    return Answer(() => new STATUS_REPLY { ServiceStatus = "running", Version = API_WS_URLS.TORDALOR_VERSION });
                case API_WS_URLS.PROSIGNER_API_LOGIN:
                    return Answer(() => Login(JSONHelper.FromJson<API_LOGIN_REQUEST>(body)));
                case API_WS_URLS.PROSIGNER_API_SIGN_FILE:
                    return Answer(() => SignFile(Caller(bearer), JSONHelper.FromJson<CRYPTO_SIGN_REQUEST>(body)));
                case API_WS_URLS.PROSIGNER_API_SIGN_HASH:
                    return Answer(() =>
                    {
                        Caller(bearer);
                        return SignHash(JSONHelper.FromJson<CRYPTO_SIGN_REQUEST>(body));
                    });
                case API_WS_URLS.PROSIGNER_API_GET_CONFIG:
                    return Answer(() =>
                    {
                        Caller(bearer);
                        return Config(JSONHelper.FromJson<CRYPTO_SIGN_CONFIG_REQUEST>(body));
                    });
                case OPEN_SESSION:
                    return AnswerJSON(() =>
                    {
                        var request = JSONHelper.FromJson<JSON_OPEN_SESSION_REQUEST>(body);
                        var token = TokenOf(request.token, bearer);
                        Save("sessions.txt", Rows("sessions.txt").Append(new[] { token, FindUser(request.cuID).cuid }));
                        return new JSON_OPEN_SESSION_REPLY();
                    });
                case CLOSE_SESSION:
                    return AnswerJSON(() =>
                    {
                        var request = JSONHelper.FromJson<JSON_CLOSE_SESSION_REQUEST>(body);
                        var token = TokenOf(request.token, bearer);
                        var sessions = Rows("sessions.txt");
                        if (sessions.RemoveAll(s => s[0] == token && s[1] == request.cuid) == 0)
                            throw new Refused(API_RETURN_CODE.INVALID_REQUEST_PARAMETER, "No open session for " + request.cuid);
                        Save("sessions.txt", sessions);
                        return new JSON_CLOSE_SESSION_REPLY();
                    });
                case LOGOUT:
                    return AnswerJSON(() =>
                    {
                        var token = TokenOf(JSONHelper.FromJson<JSON_API_LOGOUT_REQUEST>(body).token, bearer);
                        Save("tokens.txt", Rows("tokens.txt").Where(t => t[0] != token));
                        Save("sessions.txt", Rows("sessions.txt").Where(s => s[0] != token));
                        return new JSON_LOGOUT_REPLY();
                    });
                default:
                    return null;
            }
        }

        static T Answer<T>(Func<T> work) where T : MESSAGE_OUT, new()
        {
            T reply;
            try
            {
                reply = work();
            }
            catch (Exception e)
            {
                var code = (e as Refused)?.Code ?? API_RETURN_CODE.GENERAL_ERROR;
                reply = new T { returncode = code, innercode = (int)code, innermsg = e.Message };
            }
            reply.serverid = Utils.GetServerID();
            return reply;
        }

        static T AnswerJSON<T>(Func<T> work) where T : JSON_MESSAGE_REPLY, new()
        {
            try
            {
                return work();
            }
            catch (Exception e)
            {
                var code = (e as Refused)?.Code ?? API_RETURN_CODE.GENERAL_ERROR;
                return new T { ReturnCode = code, InnerCode = (int)code, InnerErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Runs one step of a job; its failure is refused with the code given.
        /// </summary>
        static T Check<T>(Func<T> step, API_RETURN_CODE code)
        {
            try
            {
                return step();
            }
            catch (Exception e) when (!(e is Refused))
            {
                throw new Refused(code, e.Message);
            }
        }

        static DataFile Data()
        {
            return JSONHelper.FromJson<DataFile>(File.ReadAllText(Path.Combine(DataDir, "prosigner.json")));
        }

        /// <summary>
        /// Tokens ("token TAB apiid") and sessions ("token TAB cuid") are kept in the data folder, so that every node
        /// started on it accepts them, as a cluster's nodes accept each other's.
        /// </summary>
        static List<string[]> Rows(string name)
        {
            var file = Path.Combine(DataDir, name);
            return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToList() : new List<string[]>();
        }

        static void Save(string name, IEnumerable<string[]> rows)
        {
            File.WriteAllLines(Path.Combine(DataDir, name), rows.Select(r => string.Join("\t", r)).ToList());
        }

        static API_LOGIN_REPLY Login(API_LOGIN_REQUEST request)
        {
            var api = Data().apis.FirstOrDefault(a => a.apiid == request.apiid);
            if (api == null)
                throw new Refused(API_RETURN_CODE.API_LOGIN_FAILURE, "Unknown API id " + request.apiid);
            if (api.apikey != request.apikey)
                throw new Refused(API_RETURN_CODE.API_LOGIN_FAILURE_INVALID_KEY, "Wrong API key for " + request.apiid);
            var token = Guid.NewGuid().ToString("N");
            Save("tokens.txt", Rows("tokens.txt").Append(new[] { token, api.apiid }));
            return new API_LOGIN_REPLY { jwt_token = token, usecompression = api.usecompression };
        }

        /// <summary>
        /// The API key a token was given to; a missing, unknown or logged-out token is refused.
        /// </summary>
        static ApiKey Caller(string token)
        {
            var row = token == null ? null : Rows("tokens.txt").FirstOrDefault(t => t[0] == token);
            var api = row == null ? null : Data().apis.FirstOrDefault(a => a.apiid == row[1]);
            if (api == null)
                throw new Refused(API_RETURN_CODE.INVALID_TOKEN, "Unknown or missing token");
            return api;
        }

        /// <summary>
        /// The session requests carry their token in the body; the Bearer header serves when they don't.
        /// </summary>
        static string TokenOf(string bodyToken, string bearer)
        {
            var token = string.IsNullOrEmpty(bodyToken) ? bearer : bodyToken;
            Caller(token);
            return token;
        }

        static User FindUser(string cuid)
        {
            return Data().users.FirstOrDefault(u => u.cuid == cuid)
                ?? throw new Refused(API_RETURN_CODE.INVALID_CRYPTO_USER, "Unknown crypto user " + cuid);
        }

        /// <summary>
        /// The tidx-th key of the user's PFX (opened with the user's pin) and its certificate chain.
        /// </summary>
        static AsymmetricKeyParameter OpenKey(User user, int tidx, out X509Certificate[] chain)
        {
            var store = new Pkcs12StoreBuilder().Build();
            using (var stream = File.OpenRead(Path.Combine(DataDir, user.pfx)))
                store.Load(stream, user.pin.ToCharArray());
            var alias = store.Aliases.Where(store.IsKeyEntry).ElementAtOrDefault(tidx)
                ?? throw new Refused(API_RETURN_CODE.INVALID_HSM_TOKEN, "No key " + tidx + " for " + user.cuid);
            chain = store.GetCertificateChain(alias).Select(c => c.Certificate).ToArray();
            return store.GetKey(alias).Key;
        }

        static AsymmetricKeyParameter Signer(CRYPTO_SIGN_REQUEST request, out User user, out X509Certificate[] chain)
        {
            user = FindUser(request.cuid);
            if (user.pin != request.pin)
                throw new Refused(API_RETURN_CODE.WRONG_USER_PIN, "Wrong pin for " + user.cuid);
            return OpenKey(user, request.tidx, out chain);
        }

        static CRYPTO_SIGN_CONFIG_REPLY Config(CRYPTO_SIGN_CONFIG_REQUEST request)
        {
            var user = FindUser(request.cuid);
            X509Certificate[] chain;
            OpenKey(user, request.tidx, out chain);
            user.layout.ChainB64Values = chain.Select(c => Convert.ToBase64String(c.GetEncoded())).ToList();
            return user.layout;
        }

        /// <summary>
        /// bufferin is a DER DigestInfo; the reply holds the user's raw PKCS#1 v1.5 signature of it.
        /// </summary>
        static CRYPTO_SIGN_REPLY SignHash(CRYPTO_SIGN_REQUEST request)
        {
            User user;
            X509Certificate[] chain;
            var key = Signer(request, out user, out chain);
            Check(() => DigestInfo.GetInstance(Asn1Sequence.GetInstance(request.bufferin)), API_RETURN_CODE.INVALID_REQUEST_PARAMETER);
            var rsa = new Pkcs1Encoding(new RsaBlindedEngine());
            rsa.Init(true, key);
            return new CRYPTO_SIGN_REPLY { bufferout = rsa.ProcessBlock(request.bufferin, 0, request.bufferin.Length) };
        }

        /// <summary>
        /// Signs the PDF with the user's key and layout; bufferin and bufferout are gzip-compressed when the
        /// login said usecompression.
        /// </summary>
        static CRYPTO_SIGN_REPLY SignFile(ApiKey api, CRYPTO_SIGN_REQUEST request)
        {
            User user;
            X509Certificate[] chain;
            var key = Signer(request, out user, out chain);
            var pdf = api.usecompression ? Check(() => Decompress(request.bufferin), API_RETURN_CODE.API_COMPRESSION_ERROR) : request.bufferin;
            var reader = Check(() => new PdfReader(pdf), API_RETURN_CODE.INVALID_FILE_FORMAT);
            var signedPdf = Check(() => SignPdf(reader, user.layout, key, chain), API_RETURN_CODE.FILE_SIGNATURE_FAILD);
            return new CRYPTO_SIGN_REPLY { bufferout = api.usecompression ? Compress(signedPdf) : signedPdf };
        }

        /// <summary>
        /// Adds a visible PKCS#7 detached SHA-256 signature in an incremental update. The box is X/Y from the
        /// page's top left, Width x Height, on the first page ("last" or "all": the last page), placed right of
        /// the signatures already there; a document holding MaxSigCount signatures is refused.
        /// </summary>
        static byte[] SignPdf(PdfReader reader, CRYPTO_SIGN_CONFIG_REPLY layout, AsymmetricKeyParameter key, X509Certificate[] chain)
        {
            int signatures = reader.AcroFields.GetSignatureNames().Count;
            if (signatures >= layout.MaxSigCount)
                throw new Refused(API_RETURN_CODE.FILE_SIGNATURE_FAILD, "Document is already fully signed");
            var output = new MemoryStream();
            var stamper = PdfStamper.CreateSignature(reader, output, '\0', null, true);
            var appearance = stamper.SignatureAppearance;
            int page = layout.Sigpage == "last" || layout.Sigpage == "all" ? reader.NumberOfPages : 1;
            float top = reader.GetPageSize(page).Height - layout.YCordinate;
            float left = layout.XCordinate + signatures * layout.Width;
            appearance.SetVisibleSignature(new Rectangle(left, top - layout.Height, left + layout.Width, top), page, null);
            appearance.SetCrypto(null, chain, null, null);
            appearance.Reason = layout.Reason;
            appearance.Contact = layout.Contact;
            appearance.Location = layout.Location;
            appearance.SignDate = DateTime.Now;
            appearance.Acro6Layers = true;
            var font = string.IsNullOrEmpty(layout.FontID) ? 0 : (int)Enum.Parse(typeof(FONT_ID), layout.FontID);
            appearance.Layer2Font = new Font(BaseFont.CreateFont(Fonts[font], BaseFont.WINANSI, false), layout.FontSize);
            if (!string.IsNullOrEmpty(layout.ImageBase64))
            {
                var image = Image.GetInstance(Convert.FromBase64String(layout.ImageBase64));
                if (layout.ImageOnly == 1)
                {
                    appearance.Image = image;
                    appearance.Layer2Text = "";
                }
                else
                {
                    appearance.SignatureGraphic = image;
                    appearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                }
            }
            PdfCmsDigitalSignature.Close(appearance, chain, new List<X509Crl>(), new Asn1SignatureFactory("SHA256WITHRSA", key));
            return output.ToArray();
        }

        static byte[] Compress(byte[] data)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
                gzip.Write(data, 0, data.Length);
            return output.ToArray();
        }

        static byte[] Decompress(byte[] data)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                gzip.CopyTo(output);
            return output.ToArray();
        }
    }
}
