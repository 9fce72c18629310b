// The start: a console stand-in of the restaurant front. It brings the in-memory front up, loads the
// plug-in as the front does, and drives it with the cashier's commands read from standard input:
//   settings URL COMPANY TOKEN | order N SUM | delivery N SUM | prebill N
//   identify N code C|phone P|barcode B|card T | pay N code C|phone P|barcode B|card T POINTS
//   close N | return N | cancel N | storno N | delete N | menu
// A yes/no question from the plug-in is answered by the next input line.
using Resto.Front.Api.Data.View;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.UDS;
using System;
using System.Globalization;
using System.Linq;
using UDS.Core.Services;

namespace FrontHost
{
    public static class Program
    {
        private static readonly InMemoryFront front = new InMemoryFront { Output = Console.WriteLine };
        private static readonly PaymentType uds = new PaymentType { Name = "UDS", PaymentSystemKey = "UDS" };

        public static void Main()
        {
            front.Cashier = new User { Name = "Кассир", Pin = "1111" };
            front.Users.AddRange(new[] { front.Cashier, new User { Name = "Plugin", Pin = "PLUGIN_USER_PIN" } });
            front.PaymentTypes.Add(uds);
            front.DiscountTypes.Add(new DiscountType { Name = "UDS", DiscountByFlexibleSum = true });
            front.ViewManager.AnswerYesNo = question => (Console.ReadLine() ?? "").Trim().ToLowerInvariant().StartsWith("y");

            var plugin = new UdsIIkoPlugin();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                try
                {
                    Run(words);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                }
            }
            plugin.Dispose();
        }

        private static decimal Number(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

        private static Order Find(string number) => front.Orders.Last(x => x.Number == int.Parse(number));

        private static void Run(string[] words)
        {
            switch (words[0])
            {
                case "settings":
                    var settings = UdsServiceManager.AppSettings.Settings;
                    (settings.UrlApi, settings.CompanyId, settings.Token) = (words[1], words[2], words[3]);
                    UdsServiceManager.AppSettings.SaveSettings(settings).Wait();
                    Console.WriteLine("settings saved: " + settings.UrlApi);
                    break;
                case "order":
                case "delivery":
                    Sums(front.CreateOrder(int.Parse(words[1]), Number(words[2]), words[0] == "delivery"));
                    break;
                case "prebill":
                    var bill = front.PrintBill(Find(words[1]));
                    Console.WriteLine("bill cheque: " + (bill?.BeforeFooter?.ToString() ?? "no UDS block"));
                    break;
                case "identify":
                    var identified = Find(words[1]);
                    Identify(identified, words);
                    Sums(identified);
                    break;
                case "pay":
                    var order = Find(words[1]);
                    Identify(order, words);
                    var item = front.AddPayment(order, uds);
                    InMemoryFront.SetPaymentSum(item, Number(words[4]));
                    front.Pay(order, item);
                    Sums(order);
                    break;
                case "close":
                    var closed = Find(words[1]);
                    Console.WriteLine($"cash cheques from the plug-in: {front.CloseOrder(closed).Count}");
                    Sums(closed);
                    break;
                case "return":
                    var returned = Find(words[1]);
                    front.ReturnPayment(returned, returned.Payments.Last(x => x.Type == uds));
                    Sums(returned);
                    break;
                case "cancel":
                    var cancelled = Find(words[1]);
                    front.EmergencyCancelPayment(cancelled, cancelled.Payments.Last(x => x.Type == uds));
                    Sums(cancelled);
                    break;
                case "storno":
                    front.Storno(Find(words[1]));
                    break;
                case "delete":
                    var deleted = Find(words[1]);
                    front.DeleteOrder(deleted);
                    Sums(deleted);
                    break;
                case "menu":
                    front.MenuButtons["UDS: настройки"]((front.ViewManager, front.Printer));
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        private static void Identify(Order order, string[] words)
        {
            front.ViewManager.InputDialogResult = words[2] switch
            {
                "phone" => new PhoneInputDialogResult { PhoneNumber = words[3] },
                "barcode" => new BarcodeInputDialogResult { Barcode = words[3] },
                "card" => new CardInputDialogResult { Track2 = words[3] },
                _ => new StringInputDialogResult { Result = words[3] }
            };
            front.CollectData(order, uds);
        }

        private static void Sums(Order order)
        {
            var payments = string.Join(", ", order.Payments.Select(x => $"{x.Type.Name} {x.Sum}"));
            Console.WriteLine($"order {order.Number} ({order.Status}): sum {order.FullSum}, to pay {order.ResultSum}, payments: {payments}");
        }
    }
}
