using Jalvivex.UI.Interfaces;
using Jalvivex.UI.Material;

namespace Jalvivex.UI
{
    public class Loyalty : ILoyalty
    {
        /// <summary>
        /// In phone mode the window hands back the number with its country code, e.g. "+79161234567".
        /// </summary>
        public string GetClientCode()
        {
            var window = new AurMaterialLoyaltyCodeInput();
            window.ShowDialog();
            return window.ClientCode ?? "";
        }
    }
}
