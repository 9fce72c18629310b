// Stand-in of the loyalty service's partner HTTP API: a small loopback server that answers the
// calls UDS.Core makes (customers/find, operations, operations/{id}/refund), every answer worked
// out from the data file it is started with and from the request. The data changes in memory only.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UdsPartnerApi
{
    public class PartnerCustomer
    {
        public string Uid { get; set; }
        public string DisplayName { get; set; }
        public string Phone { get; set; }
        public string Code { get; set; }
        public decimal Points { get; set; }
        public string Tier { get; set; }
        public decimal Rate { get; set; }
    }

    public class PartnerData
    {
        public string CompanyId { get; set; }
        public string Token { get; set; }
        public decimal MaxScoresShare { get; set; }
        public PartnerCustomer NewParticipantTier { get; set; }
        public List<PartnerCustomer> Customers { get; set; } = new List<PartnerCustomer>();
    }

    public class PartnerApiServer : IDisposable
    {
        private class Operation
        {
            public long Id;
            public PartnerCustomer Customer;
            public decimal Total, Points, Accrued;
            public bool Refunded;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Operation> _operations = new List<Operation>();
        private long _lastId = 1000;

        public PartnerData Data { get; }
        public string Url { get; }

        public PartnerApiServer(string dataFile, int port)
        {
            Data = JsonConvert.DeserializeObject<PartnerData>(File.ReadAllText(dataFile));
            Url = $"http://127.0.0.1:{port}/partner/v2";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                int status;
                object answer;
                lock (Data)
                {
                    (status, answer) = Handle(ctx.Request);
                }
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private static (int, object) Error(int status, string code, string message) => (status, new { errorCode = code, message });

        private (int, object) Handle(HttpListenerRequest request)
        {
            var auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Data.CompanyId}:{Data.Token}"));
            if (request.Headers["Authorization"] != auth)
            {
                return Error(401, "unauthorized", "Wrong company id or token");
            }
            if (!DateTime.TryParseExact(request.Headers["X-Timestamp"], "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out _))
            {
                return Error(400, "badRequest", "X-Timestamp must be an ISO 8601 UTC time");
            }
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var body = request.HasEntityBody ? new StreamReader(request.InputStream).ReadToEnd() : "";
            if (request.HttpMethod == "GET" && path.EndsWith("/customers/find"))
            {
                return FindCustomer(request.QueryString["code"], request.QueryString["phone"],
                    decimal.Parse(request.QueryString["total"] ?? "0", CultureInfo.InvariantCulture));
            }
            if (request.HttpMethod == "POST" && path.EndsWith("/operations"))
            {
                return CreateOperation(JObject.Parse(body));
            }
            var segments = path.Split('/');
            if (request.HttpMethod == "POST" && path.EndsWith("/refund") && long.TryParse(segments[segments.Length - 2], out var id))
            {
                var partial = string.IsNullOrWhiteSpace(body) ? 0 : (JObject.Parse(body).Value<decimal?>("partialAmount") ?? 0);
                return Refund(id, partial);
            }
            return Error(404, "notFound", "Unknown method " + path);
        }

        private PartnerCustomer Find(string code, string phone)
        {
            return !string.IsNullOrWhiteSpace(code)
                ? Data.Customers.FirstOrDefault(x => x.Code == code)
                : Data.Customers.FirstOrDefault(x => !string.IsNullOrWhiteSpace(phone) && x.Phone == phone);
        }

        private decimal DiscountAmount(PartnerCustomer customer, decimal total) => Math.Round(total * customer.Rate / 100, 2);

        private decimal MaxPoints(PartnerCustomer customer, decimal total) =>
            Math.Min(customer.Points, Math.Round((total - DiscountAmount(customer, total)) * Data.MaxScoresShare, 2));

        private (int, object) FindCustomer(string code, string phone, decimal total)
        {
            var customer = Find(code, phone);
            if (customer == null)
            {
                return Error(404, "notFound", "Customer not found");
            }
            return (200, new
            {
                user = new
                {
                    uid = customer.Uid,
                    displayName = customer.DisplayName,
                    phone = customer.Phone,
                    participant = new
                    {
                        points = customer.Points,
                        membershipTier = new { uid = customer.Tier.ToLowerInvariant(), name = customer.Tier, rate = customer.Rate, conditions = new { totalCashSpent = new { } } }
                    }
                },
                code = string.IsNullOrWhiteSpace(code) ? null : customer.Code,
                purchase = new
                {
                    total,
                    maxPoints = MaxPoints(customer, total),
                    discountAmount = DiscountAmount(customer, total),
                    discountPercent = customer.Rate
                }
            });
        }

        private (int, object) CreateOperation(JObject body)
        {
            var code = (string)body["code"];
            var phone = (string)body["participant"]?["phone"];
            var customer = Find(code, phone);
            if (customer == null)
            {
                if (!string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(phone))
                {
                    return Error(404, "notFound", "Customer not found");
                }
                customer = new PartnerCustomer
                {
                    Uid = Guid.NewGuid().ToString(),
                    DisplayName = phone,
                    Phone = phone,
                    Tier = Data.NewParticipantTier.Tier,
                    Rate = Data.NewParticipantTier.Rate
                };
                Data.Customers.Add(customer);
            }
            var receipt = body["receipt"];
            var total = receipt?.Value<decimal?>("total") ?? 0;
            var points = receipt?.Value<decimal?>("points") ?? 0;
            var cash = receipt?.Value<decimal?>("cash") ?? 0;
            if (points > customer.Points)
            {
                return Error(400, "insufficientFunds", $"Not enough points: {customer.Points.ToString(CultureInfo.InvariantCulture)}");
            }
            var maxPoints = MaxPoints(customer, total);
            if (points > maxPoints)
            {
                return Error(400, "invalidChecksum", $"Points above the limit: {maxPoints.ToString(CultureInfo.InvariantCulture)}");
            }
            var operation = new Operation
            {
                Id = ++_lastId,
                Customer = customer,
                Total = total,
                Points = points,
                Accrued = Math.Round(cash * customer.Rate / 100, 2)
            };
            customer.Points += operation.Accrued - points;
            _operations.Add(operation);
            return (200, Result(operation.Id, "NORMAL", customer, operation.Accrued));
        }

        private (int, object) Refund(long id, decimal partialAmount)
        {
            var operation = _operations.FirstOrDefault(x => x.Id == id);
            if (operation == null || operation.Refunded)
            {
                return Error(400, "invalidOperation", $"Operation {id} is unknown or refunded");
            }
            var share = partialAmount == 0 || operation.Total == 0 ? 1 : Math.Min(1, partialAmount / operation.Total);
            var accrued = Math.Round(operation.Accrued * share, 2);
            operation.Customer.Points += Math.Round(operation.Points * share, 2) - accrued;
            operation.Refunded = true;
            return (200, Result(++_lastId, "REVERSAL", operation.Customer, -accrued));
        }

        private static object Result(long id, string status, PartnerCustomer customer, decimal accrued) => new
        {
            id,
            status,
            currentDiscountRate = customer.Rate,
            currentScoresRate = customer.Rate,
            accruedPoints = accrued,
            created = DateTimeOffset.Now
        };

        public void Dispose() => _listener.Close();
    }
}
