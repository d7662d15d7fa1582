/*
 * Sends a text to a Telegram chat from the constructor, so creating an instance is the send. The
 * base URL, bot token and chat id come from environment variables, and any exception from the
 * request is logged through Logger instead of reaching the caller.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Privenex.Advanced.Ratificacion.Services
{
    /// <summary>
    /// Sends a message through the Telegram Bot API (sendMessage) as soon as it is created.
    /// A failed send is logged, never thrown.
    /// </summary>
    public class TelegramServices
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these three values are set by the
        /// time the URL is built.
        /// </summary>
        string TELEGRAM_API_URL = Environment.GetEnvironmentVariable("TELEGRAM_API_URL") ?? "https://api.telegram.org";
        string TELEGRAM_BOT_TOKEN = Environment.GetEnvironmentVariable("TELEGRAM_BOT_TOKEN") ?? "";
        string TELEGRAM_CHAT_ID = Environment.GetEnvironmentVariable("TELEGRAM_CHAT_ID") ?? "";

        public TelegramServices(string mensaje)
        {
            var url = $"{TELEGRAM_API_URL}/bot{TELEGRAM_BOT_TOKEN}/sendMessage";

            // Serializes to a JSON object with chat_id and text, the field names sendMessage
            // reads.
            string body = JsonConvert.SerializeObject(new { chat_id = TELEGRAM_CHAT_ID, text = mensaje });

            try
            {
                using (WebClient httpRequest = new WebClient())
                {
                    httpRequest.Headers[HttpRequestHeader.ContentType] = "application/json";
                    httpRequest.UploadString(url, "POST", body);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error TelegramServices: " + e.Message);
            }
        }
    }
}
