/*
 * Calls two GET endpoints on a registration service and turns each JSON reply into a typed result
 * object. Both methods escape their arguments into a query string on the base address, download
 * the body with a new WebClient that is disposed right after, and deserialize it with Json.NET.
 */
using System;
using System.Net;
using Newtonsoft.Json;
namespace Privenex.Advanced.Ratificacion.Services 
{
    public class ApiServiceKitRegistro
    {
        /// <summary>
        /// Read once per instance; the fallback is used only when the variable is unset, not when
        /// it is empty.
        /// </summary>
        string KIT_REGISTRO_URL = Environment.GetEnvironmentVariable("KIT_REGISTRO_URL") ?? "http://192.168.2.91:4000";

        public KitRegistroOperadores GetJsonOperadoresComboKit(string CuitLogin , string UserId )
        {
            // Uri.EscapeDataString throws on null, so a null argument is sent as an empty value.
            string url = KIT_REGISTRO_URL + "/Login/GetOperadoresComboKit?CuitLogin=" + Uri.EscapeDataString(CuitLogin ?? string.Empty) + "&CuitDespa=&UserId=" + Uri.EscapeDataString(UserId ?? string.Empty) + "&w10=true";
            try
            {
                string json = null;
                using (WebClient wc = new WebClient())
                {
                    json = wc.DownloadString(url);
                }
                return JsonConvert.DeserializeObject<KitRegistroOperadores>(json);
            }
            catch(Exception ex) {
                    // Download and parsing failures both reach the caller.
                    throw ex;
                      }
            
           
        }


        /// <summary>
        /// Same flow as the operators request, but here CuitDespa carries a value, where that call
        /// sends it empty.
        /// </summary>
        public KitResgisto GetJsonSignToken(string CuitLogin , string CuitDespa , string UserId)
        {
            string url = KIT_REGISTRO_URL + "/Login/KitMariaRegistro?CuitLogin=" + Uri.EscapeDataString(CuitLogin ?? string.Empty) + "&CuitDespa=" + Uri.EscapeDataString(CuitDespa ?? string.Empty) + "&UserId=" + Uri.EscapeDataString(UserId ?? string.Empty) + "&w10=true";
            try
            {
                string json = null;
                using (WebClient wc = new WebClient())
                {
                    json = wc.DownloadString(url);
                }
                
                return JsonConvert.DeserializeObject<KitResgisto>(json);
            }catch(Exception ex) {
                                    throw ex;
                                }
        }
        }
}
