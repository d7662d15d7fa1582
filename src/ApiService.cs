/*
 * Wraps the JSON-over-HTTP calls the ratification tool makes to two base addresses: a login and
 * reference-data API and an "advanced" API for sessions, ratification and KitMaria auto-login.
 * Nearly every method follows the same path: it serializes a parameter object, POSTs the UTF-8
 * bytes with a fresh WebClient, decodes the reply as UTF-8 and deserializes it with a camel-case
 * contract resolver. GetAduanas and the two GetDespachantes methods use GET instead. The login
 * methods produce the access token that most other methods send as a Bearer Authorization header.
 * The only state an instance holds is its base-address fields, so separate calls share nothing
 * else.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Privenex.Advanced.Ratificacion.Entidades;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using System.IO;

namespace Privenex.Advanced.Ratificacion.Services
{
    public class ApiService
    {
        string SERVER_HTTP = "http://192.168.2.91:8084";

        /// <summary>
        /// Read once, when the instance is constructed. The default applies only when the variable
        /// is unset (null). If the variable is set to an empty string, that empty value is kept,
        /// because ?? does not treat "" as missing. The login, Aduana and Despachante endpoints are
        /// built on this base.
        /// </summary>
        string ADUANA_API_URL = Environment.GetEnvironmentVariable("ADUANA_API_URL") ?? "https://api.aduana-web.example";
        /// <summary>
        /// Same rule as the field above. This base serves every Ratificacion, KitMaria and
        /// ConsultaConstacia endpoint in the class.
        /// </summary>
        string ADUANA_APIADV_URL = Environment.GetEnvironmentVariable("ADUANA_APIADV_URL") ?? "https://apiadv.aduana-web.example";


        /// <summary>
        /// Returns a display label for the two KitMaria services and an empty string for any other
        /// enum value. Callers can therefore test for "" to detect a service that has no label.
        /// </summary>
        public string GetServicioNombre(ServicioAutoLogin servicio)
        {
            if (servicio == ServicioAutoLogin.KIT_MARIA_REG_W10)
                return "Kit Maria (Registro)";
            if (servicio == ServicioAutoLogin.KIT_MARIA_OFIC_W10)
                return "Kit Maria (Oficialización)";

            return "";
        }
        /// <summary>
        /// Produces the application name that VerificarDelegacionKitMaria sends to GetApp as
        /// NombreAplicacion. Any service other than the two KitMaria values maps to the generic
        /// "cualquiera".
        /// </summary>
        public string GetServicioCodigo(ServicioAutoLogin servicio)
        {
            if (servicio == ServicioAutoLogin.KIT_MARIA_REG_W10)
                return "kitmariaregw10";
            if (servicio == ServicioAutoLogin.KIT_MARIA_OFIC_W10)
                return "kitmariaoficw10";

            return "cualquiera";
        }


        /// <summary>
        /// Returns the AccessToken on success. A 4xx reply yields the string "ERROR: " plus the
        /// server message instead of an exception, so callers must check that prefix before using
        /// the result as a token. No response at all, or any other status, ends in a thrown
        /// WebException.
        /// </summary>
        public string ObtenerTokenApiZaltano(string usuario, string password)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonLoginBody = JsonConvert.SerializeObject(new paramsLogin
            {
                UserName = usuario,
                Password = password,
                cuitDespachante = "",
                aduana = ""
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_API_URL}/mongo/api/Account/Login";

            // Only the URL is logged here; the serialized body holding the password is not.
            Logger.Info(url);

            //variable a devolver
            string Auth_Token = "";
            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            // The same settings object is used both for the success body and for the 4xx error
            // body below.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            // Created outside the try so that the finally block can dispose it on every path,
            // including when an exception is rethrown.
            WebClient httpRequest = new WebClient();
            try
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;

                //Ejecutamos el Request
                byte[] responseArray = httpRequest.UploadData(url, method, postArray);

                //Deserializamos el Response y obtenemos el Token
                Auth_Token = JsonConvert.DeserializeObject<Rtalogin>(Encoding.UTF8.GetString(responseArray),settings).AccessToken;
            }
            catch (WebException e)
            {
                Logger.Error("Error ObtenerTokenApiZaltano");
                Logger.Error(e.Message);

                // With no HTTP response (DNS failure, timeout, refused connection) the
                // WebException itself goes to the caller.
                if (e.Response == null)
                    throw;
                // The status is read as an integer so that a range can be tested. For example, 401
                // falls in the 4xx branch and 503 goes to the else branch.
                var code = (int)(e.Response as HttpWebResponse).StatusCode;
                // A 4xx response, 400 included, is returned as an error.
                if (code >= 400 && code < 500)
                {
                    // The error body must be JSON that fits errorPost, or deserialization throws
                    // from inside this catch. A 404 whose body carries message "x" makes the
                    // method return "ERROR: x".
                    var errorPostResponse = JsonConvert.DeserializeObject<errorPost>(new StreamReader(e.Response.GetResponseStream()).ReadToEnd(), settings);
                    e.Response.Dispose();
                    Auth_Token = "ERROR: " + errorPostResponse.Message;
                }else
                {
                    // Codes outside 400–499 get their raw body logged before the exception is
                    // rethrown, because that body is otherwise lost once the exception leaves.
                    var errorPostResponse = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                    Logger.Error("body");
                    Logger.Error(errorPostResponse);

                    throw e;
                }
                
            }
            finally
            {
                if (httpRequest != null)
                    httpRequest.Dispose();
            }

            // Still "" only if the success reply deserialized to an AccessToken that was itself
            // empty.
            return Auth_Token;
        }

        /// <summary>
        /// Sends only the Cuit in the body and returns the whole deserialized envelope without
        /// inspecting it. Any exception, including a WebException for an HTTP error, reaches the
        /// caller.
        /// </summary>
        public respSesionAFIP GetSessionInfo(string token, string cuit)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonParsado = JsonConvert.SerializeObject(new paramSesionAFIP
            {
                Cuit = cuit
            }, Newtonsoft.Json.Formatting.Indented);

            var url = $"{ADUANA_APIADV_URL}/Ratificacion/GetSessionInfo";

            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";

            byte[] postArray = Encoding.UTF8.GetBytes(JsonParsado);

            byte[] responseArray;
            try
            {
                using (WebClient httpRequest = new WebClient())
                {
                    //Definimos el content
                    httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;

                    // The token is sent as-is after "Bearer "; a null token produces the header
                    // value "Bearer ".
                    httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                    //Ejecutamos el Request
                    responseArray = httpRequest.UploadData(url, method, postArray);
                }
                //Deserializamos el Response
                var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                return JsonConvert.DeserializeObject<respSesionAFIP>(respuestaFromApi, settings);

            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Two-stage parse. The outer envelope comes from GetSessionInfo, and RawApiResponse is a
        /// JSON string nested inside it. That inner string is deserialized here only when the outer
        /// status is the string "200".
        /// </summary>
        public Entidades.ApiServicesGetInfoResponseRaw GetSessionInfoRawParsed(string token, string cuit)
        {

            var respuesta = GetSessionInfo(token, cuit);

            if (respuesta != null && respuesta.ParsedResponse.StatusCode == "200")
            {
                // Unlike the outer parse, this one uses Json.NET's default settings, with no
                // camel-case resolver.
                return JsonConvert.DeserializeObject<Entidades.ApiServicesGetInfoResponseRaw>(respuesta.RawApiResponse);
            }

            // Returns null when the envelope is null or the status is anything other than "200".
            // Exceptions from GetSessionInfo are not caught here.
            return null;
        }


        /// <summary>
        /// Posts the same body to the same GetSessionInfo endpoint as GetSessionInfo and returns
        /// the same type, so the two are interchangeable for callers.
        /// </summary>
        public respSesionAFIP VerificarSesionAFIP(string token, string cuit)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonParsado = JsonConvert.SerializeObject(new paramSesionAFIP
            {
                Cuit = cuit
            }, Newtonsoft.Json.Formatting.Indented);

            var url = $"{ADUANA_APIADV_URL}/Ratificacion/GetSessionInfo";

            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";

            byte[] postArray = Encoding.UTF8.GetBytes(JsonParsado);

            byte[] responseArray;
            try
            {
                using (WebClient httpRequest = new WebClient())
                {
                    //Definimos el content
                    httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;

                    httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                    //Ejecutamos el Request
                    responseArray = httpRequest.UploadData(url, method, postArray);
                }

                //Deserializamos el Response
                var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                return JsonConvert.DeserializeObject<respSesionAFIP>(respuestaFromApi, settings);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Verifica que el delegado tenga creado el kit y pueda consultar
        /// </summary>
        /// <param name="token"></param>
        /// <param name="cuit"></param>
        /// <param name="servicio"></param>
        /// <returns></returns>
        public bool VerificarDelegacionKitMaria(string token, string cuit, ServicioAutoLogin servicio)
        {
            // KillOnFail keeps its default of false. The result is true only when the parsed
            // status is exactly the string "200". An HTTP error surfaces as a WebException from
            // GetApp rather than as false.
            var respuesta = GetApp(token, cuit, GetServicioCodigo(servicio));
            if(respuesta.ParsedResponse.StatusCode == "200")
                return true;

            return false;
        }

        /// <summary>
        /// Builds "apellido nombres" from the constancia lookup. Each part is cleaned by removing
        /// double quotes, backslashes, the literal key word and colons. For example, the value
        /// "\"apellido\":\"PEREZ\"" becomes apellido:PEREZ, then :PEREZ, then PEREZ, so the result
        /// is "PEREZ JUAN". A null part becomes "", which leaves a leading or trailing space, as in
        /// " JUAN".
        /// </summary>
        public string GetNombreApellidoByCuit(string accessToken, string cuit)
        {
            var persona = GetConsultaConstaciaDatos(accessToken, cuit);
            var apellido = "";

            if(persona.Apellido != null)
            {
                // Replace is ordinal and case-sensitive, so only the lowercase word "apellido" is
                // removed; "Apellido" would remain.
                apellido = persona.Apellido.Replace("\"", "")
                                            .Replace("\\", "")
                                            .Replace("apellido", "")
                                            .Replace(":", "");
            }
            else
            {
                apellido = "";
            }
            
            var nombres = "";
            if(persona.Nombres != null)
            {
                // The same cleaning as for the surname, but removing the lowercase word "nombre".
                // Any "s" of "nombres" that follows it would remain.
                nombres = persona.Nombres.Replace("\"", "")
                                            .Replace("\\", "")
                                            .Replace("nombre", "")
                                            .Replace(":", "");
            }
            else
            {
                nombres = "";
            }

            return apellido + " " + nombres;
        }

        /// <summary>
        /// Posts the CUIT as idPersona. There is no try block, so a failed request throws a
        /// WebException straight to the caller.
        /// </summary>
        public RespConsultaConstaciaDatos GetConsultaConstaciaDatos(string accessToken, string cuit)
        {
            string JsonLoginBody = JsonConvert.SerializeObject(new ConsultaConstaciaDatos
            {
                idPersona = cuit
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_APIADV_URL}/ConsultaConstacia/getDatos";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);
            

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return JsonConvert.DeserializeObject<RespConsultaConstaciaDatos>(respuestaFromApi,settings);
        }

        /// <summary>
        /// Password and Token are always sent empty. Only the CUIT, the application name and
        /// KillOnFail vary. The response envelope is returned unchecked, and callers such as
        /// VerificarDelegacionKitMaria read its StatusCode string.
        /// </summary>
        public respLoginAFIP GetApp(string accessToken, string cuit, string nombreApp, bool KillOnFail = false)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonLoginBody = JsonConvert.SerializeObject(new ParamGetApp
            {
                Cuit = cuit,
                Password = "",
                Token = "",
                NombreAplicacion = nombreApp,
                KillOnFail = KillOnFail
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_APIADV_URL}/Ratificacion/GetApp";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return JsonConvert.DeserializeObject<respLoginAFIP>(respuestaFromApi, settings);
        }

        /// <summary>
        /// Logs into the remote session and returns a message string. When the server gives no
        /// ResponseObject, the method either treats an already-open session as success or throws.
        /// Because token defaults to "" and Json.NET includes nulls by default, this sends "Token":
        /// "" when no token is given, whereas IniciarSesionAFIPv2 sends "Token": null.
        /// </summary>
        public string IniciarSesionAFIP(string accessToken, string cuit, string password, string token = "", string captcha = null)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonLoginBody = JsonConvert.SerializeObject(new ParamLoginAFIP
            {
                Cuit = cuit,
                Password = password,
                Token = token,
                Captcha = captcha
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_APIADV_URL}/Ratificacion/Login";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var responseDeserialized = JsonConvert.DeserializeObject<respLoginAFIP>(respuestaFromApi, settings);

            // A missing ResponseObject is not always a failure; the ApiMessage decides which case
            // applies.
            if(responseDeserialized.ParsedResponse.ResponseObject == null)
            {
                // StartsWith here is case- and culture-sensitive. Any ApiMessage beginning with
                // this exact text makes the method return "OK" without a message from the server.
                if (responseDeserialized.ParsedResponse.ApiMessage.StartsWith("Already have a"))
                    return "OK";

                // Any other message, including an empty one, becomes an Exception whose text
                // starts with a fixed heading and a blank line. A null ApiMessage throws on the
                // StartsWith call before reaching this line.
                throw new Exception("Error al Iniciar Sesion en AFIP\n\n" + responseDeserialized.ParsedResponse.ApiMessage);
            }

            // On success the caller receives the server's message text, not a fixed "OK".
            return responseDeserialized.ParsedResponse.ResponseObject.Message;
        }




        /// <summary>
        /// Returns true only when the parsed StatusCode equals the number 200. Here StatusCode is
        /// compared as an integer, unlike the "200" string used with respSesionAFIP and
        /// respLoginAFIP.
        /// </summary>
        public bool RemoveSession(string accessToken, string cuitLogin)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonLoginBody = JsonConvert.SerializeObject(new ParamRemove
            {
                CuitLogin = cuitLogin
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_APIADV_URL}/Ratificacion/RemoveSessionByCuit";

            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var rta = JsonConvert.DeserializeObject<ResponseRemove>(respuestaFromApi, settings);

            return (rta.ParsedResponse.StatusCode == 200);
        }




        /// <summary>
        /// Sends the same request as IniciarSesionAFIP but returns the whole envelope with no
        /// checks. It never throws for an "already have" or failure message, so the caller must
        /// inspect ParsedResponse itself.
        /// </summary>
        public respLoginAFIP IniciarSesionAFIPv2(string accessToken, string cuit, string password, string token = null, string captcha = null)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonLoginBody = JsonConvert.SerializeObject(new ParamLoginAFIP
            {
                Cuit = cuit,
                Password = password,
                Token = token,
                Captcha = captcha
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_APIADV_URL}/Ratificacion/Login";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var responseDeserialized = JsonConvert.DeserializeObject<respLoginAFIP>(respuestaFromApi, settings);

            return responseDeserialized;
        }

        /// <summary>
        /// Asks whether the CUIT can ratify and returns "ERROR - …" or "OK" in mensaje. When the
        /// server requires the agent combo, the returned lists are filled from the server's
        /// dictionaries. Only CuitLogin and CuitDespa carry data; the declaration fields are sent
        /// empty because no specific despacho is being checked.
        /// </summary>
        public RespCanRatificar CanRatificar(string token, string cuitSesionAFIP, string cuit)
        {
            var RespCanRatificar = new RespCanRatificar();

            #region seteo variables RATIFICACION

            string JsonLoginBody = JsonConvert.SerializeObject(new paramRatificacion
            {
                CuitLogin = cuitSesionAFIP,
                CuitDespa = cuit,
                PassLogin = "",
                Anio = "",
                Aduana = "",
                TipoDeclaracion = "",
                Secuencia = "",
                DigitoVerificador = "",
                ResultMessage = "",
            }, Newtonsoft.Json.Formatting.Indented);

            #endregion

            var url = $"{ADUANA_APIADV_URL}/Ratificacion/CanRatificarDespacho";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;

                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }
            var RespuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

            //Deserializamos el Response
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var canRatificar = JsonConvert.DeserializeObject<respCanRatificacion>(RespuestaFromApi,settings);

            if (!canRatificar.CanRatificarResultado.WasSuccessful)
            {
                // The instance is not kept; only its constructor runs with the result message.
                new TelegramServices(canRatificar.ResultMessage);

                // On failure the method returns at once, so the empresa and agente lists are left
                // as RespCanRatificar created them.
                RespCanRatificar.mensaje = "ERROR - " + canRatificar.ResultMessage;
                return RespCanRatificar;
            }

            if (canRatificar.CanRatificarResultado.RequiresPostComboAgente)
            {
                // The dictionary value is passed as the first constructor argument and the key as
                // the second. For example, the entry {"20123": "ACME"} becomes new Empresa("ACME",
                // "20123").
                foreach(var item in canRatificar.CanRatificarResultado.ComboEmpresaValues)
                {
                    RespCanRatificar.ListaEmpresas.Add(new Empresa(item.Value, item.Key));
                }

                foreach(var item in canRatificar.CanRatificarResultado.ComboAgenteValues)
                {
                    RespCanRatificar.ListaAgentes.Add(new agente(item.Value, item.Key));
                }
                RespCanRatificar.mensaje = "OK";
            }
            else
            {
                // Both branches set "OK". The branches differ only in whether the combo lists were
                // filled.
                RespCanRatificar.mensaje = "OK";
            }

            return RespCanRatificar;
        }

        /// <summary>
        /// This overload sends rol as an int. The RolAutoLogin overload below sends the role's
        /// number.
        /// </summary>
        public string AutoLoginKitMariaRegistro(string accessToken, string CuitLogin, string CuitDespa, ServicioAutoLogin servicio, int rol)
        {
            // The try covers the whole request so that HTTP errors can be rewritten below into an
            // Exception that carries the status and body.
            try
            {
                string JsonLoginBody = JsonConvert.SerializeObject(new paramAutoLoginKitMariaRegistro
                {
                    CuitLogin = CuitLogin,
                    CuitDespa = CuitDespa,
                    UserId = "AutoLogin",
                    Servicio = servicio,
                    Rol = rol
                }, Newtonsoft.Json.Formatting.Indented);

                // Writes the full request body, including both CUITs, to standard output.
                System.Console.WriteLine(JsonLoginBody);

                var url = $"{ADUANA_APIADV_URL}/KitMaria/AutoLoginKitMariaRegistro";


                //pasamos a Bytes
                string contentType = "application/json";
                string method = "POST";
                byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

                byte[] responseArray;
                using (WebClient httpRequest = new WebClient())
                {
                    //Definimos el content
                    httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                    httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;

                    //Ejecutamos el Request
                    responseArray = httpRequest.UploadData(url, method, postArray);
                }

                //Deserializamos el Response
                var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);


                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                var respuesta = JsonConvert.DeserializeObject<ResponseAutoLoginKitMariaRegistro>(respuestaFromApi, settings);

                // On status 200, ResponseObject is the string returned to the caller.
                if (respuesta.ParsedResponse.StatusCode == 200)
                {
                    return respuesta.ParsedResponse.ResponseObject;
                }
                else
                {
                    // This Exception is not a WebException, so it passes through the generic catch
                    // below and reaches the caller with this text.
                    throw new Exception("Error en AutoLoginKitMariaRegistro \n\n" + respuesta.ParsedResponse.ApiMessage);
                }

            }
            catch (WebException webEx) // Capturamos errores HTTP
            {
                // Only errors that carry an HTTP response are translated. The body is read in full
                // and disposed through the using blocks.
                if (webEx.Response != null)
                {
                    string errorDetails;
                    try
                    {
                        // Leemos el cuerpo de la respuesta de error
                        using (var stream = webEx.Response.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            errorDetails = reader.ReadToEnd();
                        }
                    }
                    catch (Exception)
                    {
                        // If the error body cannot be read, the original WebException is raised
                        // instead of the translated one.
                        throw webEx;
                    }
                    // Incluimos el status code y el cuerpo del mensaje
                    throw new Exception($"Error del Servidor (HTTP {((HttpWebResponse)webEx.Response).StatusCode}): {errorDetails}", webEx);
                }
                // Without a response (DNS failure, timeout, refused connection) the original
                // exception is rethrown unchanged.
                throw;
            }
            catch (Exception ex) 
            {
                // Covers the non-200 Exception above and any deserialization error, passing them
                // to the caller.
                throw ex;
            }
        }
        /// <summary>
        /// This overload sends rol as its number, and, unlike the int overload, WebExceptions pass
        /// through untranslated.
        /// </summary>
        public string AutoLoginKitMariaRegistro(string accessToken, string CuitLogin, string CuitDespa, ServicioAutoLogin servicio, RolAutoLogin rol)
        {
            // (int)rol puts the enum's underlying number into the same int Rol field that the
            // other overload fills directly.
            string JsonLoginBody = JsonConvert.SerializeObject(new paramAutoLoginKitMariaRegistro
            {
                CuitLogin = CuitLogin,
                CuitDespa = CuitDespa,
                UserId = "AutoLogin",
                Servicio = servicio,
                Rol = (int)rol
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_APIADV_URL}/KitMaria/AutoLoginKitMariaRegistro";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;

                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);


            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var respuesta = JsonConvert.DeserializeObject<ResponseAutoLoginKitMariaRegistro>(respuestaFromApi, settings);

            if (respuesta.ParsedResponse.StatusCode == 200)
            {
                return respuesta.ParsedResponse.ResponseObject;
            }
            else
            {
                throw new Exception("Error en AutoLoginKitMariaRegistro \n\n" + respuesta.ParsedResponse.ApiMessage);
            }
        }
        /// <summary>
        /// Runs the delegate auto-login with W10 set to true and empty CuitDespa, Pass and
        /// TokenLogin. The reply is parsed into the same response type as
        /// AutoLoginGetOperadoresComboKit, so a success yields a string-to-string dictionary.
        /// </summary>
        public Dictionary<string, string> AutoLoginKitDelegado(string accessToken, string CuitLogin)
        {
            string JsonLoginBody = JsonConvert.SerializeObject(new paramAutoLoginKitDelegado
            {
                CuitLogin = CuitLogin,
                CuitDespa = "",
                Pass = "",
                TokenLogin = "",
                UserId = "AutoLogin",
                W10 = true
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_APIADV_URL}/KitMaria/AutoLoginKitDelegado";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;

                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);


            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var respuesta = JsonConvert.DeserializeObject<ResponseAutoLoginGetOperadoresComboKit>(respuestaFromApi, settings);

            // Any status other than the number 200 becomes an Exception carrying the ApiMessage.
            if (respuesta.ParsedResponse.StatusCode == 200)
            {
                return respuesta.ParsedResponse.ResponseObject;
            }
            else
            {
                throw new Exception("Error en AutoLoginKitDelegado \n\n" + respuesta.ParsedResponse.ApiMessage);
            }
        }

        /// <summary>
        /// Requests the operator combo for one service and returns its key/value dictionary on
        /// status 200. HTTP errors propagate as WebException. The request body is logged before
        /// sending.
        /// </summary>
        public Dictionary<string, string> AutoLoginGetOperadoresComboKit(string accessToken, string CuitLogin, ServicioAutoLogin servicioAutoLogin)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonLoginBody = JsonConvert.SerializeObject(new paramAutoLoginGetOperadoresComboKit
            {
                CuitLogin = CuitLogin,
                UserId = "AutoLogin",
                Servicio = servicioAutoLogin
            }, Newtonsoft.Json.Formatting.Indented);

            Logger.Info(JsonLoginBody);

// The same advanced base address as the other KitMaria calls.
var url = $"{ADUANA_APIADV_URL}/KitMaria/AutoLoginGetOperadoresComboKit";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }

            //Deserializamos el Response
            var respuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var respuesta = JsonConvert.DeserializeObject<ResponseAutoLoginGetOperadoresComboKit>(respuestaFromApi,settings);

            if(respuesta.ParsedResponse.StatusCode == 200)
            {
                return respuesta.ParsedResponse.ResponseObject;
            }
            else
            {
                throw new Exception("Error en AutoLoginGetOperadoresComboKit \n\n" + respuesta.ParsedResponse.ApiMessage);
            }

        }

        /// <summary>
        /// Splits despacho by fixed positions, so it must have at least 16 characters or Substring
        /// throws ArgumentOutOfRangeException; characters after the 16th are ignored. cuitEmpresa
        /// and tipoAgente are passed through as the combo choices that CanRatificar offered.
        /// </summary>
        public string RatificarOperacion(string token, string cuitSesionAFIP, string cuit, string despacho, string cuitEmpresa, string tipoAgente)
        {
            #region seteo variables RATIFICACION

            // Example: "24001IC04123456A" yields Anio "24", Aduana "001", TipoDeclaracion "IC04",
            // Secuencia "123456" and DigitoVerificador "A".
            string JsonLoginBody = JsonConvert.SerializeObject(new paramRatificacion
            {
                CuitLogin = cuitSesionAFIP,
                PassLogin = "",
                Anio = despacho.Substring(0, 2),
                Aduana = despacho.Substring(2, 3),
                TipoDeclaracion = despacho.Substring(5, 4),
                Secuencia = despacho.Substring(9, 6),
                DigitoVerificador = despacho.Substring(15, 1),
                CuitDespa = cuit,
                ResultMessage = "",
                EmpresaCombo = cuitEmpresa, 
                TipoAgente = tipoAgente
            }, Newtonsoft.Json.Formatting.Indented);

            #endregion

            // Any HTTP failure reaches the caller as a WebException. Only a successful reply gets
            // the OK/ERR formatting.
            var url = $"{ADUANA_APIADV_URL}/Ratificacion/TryRatificarDespacho";


            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            byte[] responseArray;
            using (WebClient httpRequest = new WebClient())
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;

                httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                //Ejecutamos el Request
                responseArray = httpRequest.UploadData(url, method, postArray);
            }
            var RespuestaFromApi = System.Text.Encoding.UTF8.GetString(responseArray);

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var respuesta = JsonConvert.DeserializeObject<Entidades.respRatificacion>(RespuestaFromApi,settings);

            // Only ScrapResult.OK counts as success; any other value is reported with "ERR - " and
            // its name or number.
            if (respuesta.ScrapResult == ScrapResult.OK)
                return "OK - " + respuesta.ResultMessage;

            // The enum is concatenated through its ToString. A value such as ScrapResult.OK prints
            // by name, and an undefined value prints as its number.
            return "ERR - " + respuesta.ResultMessage + "\n\n\n scrap: " + respuesta.ScrapResult;
        }


        /// <summary>
        /// Fetches the customs office list with an unauthenticated GET. Any exception, from the
        /// network or from parsing, is swallowed, and a fixed list embedded in the code is returned
        /// instead, so callers get data even when offline.
        /// </summary>
        public List<Aduana> GetAduanas()
        {
            var url = $"{ADUANA_API_URL}/mongo/api/DatosGenericos/Aduana";

            try
            {
                var json = "";
                using (WebClient httpRequest = new WebClient())
                {
                    json = httpRequest.DownloadString(url);
                }

                // This parse uses default settings, so it matches the service's property names as
                // Json.NET does without a camel-case resolver. A body of "null" returns null
                // without falling back.
                List<Aduana> aduanaList = JsonConvert.DeserializeObject<List<Aduana>>(json);

                return aduanaList;
            }
            catch (Exception)
            {
                // The embedded list is parsed again on every failed call; nothing is cached
                // between calls.
                return JsonConvert.DeserializeObject<List<Aduana>>("[{\"Codigo\":\"012\",\"Descripcion\":\"CLORINDA\"},{\"Codigo\":\"017\",\"Descripcion\":\"CORDOBA\"},{\"Codigo\":\"055\",\"Descripcion\":\"SAN JUAN\"},{\"Codigo\":\"089\",\"Descripcion\":\"SANTIAGO DEL ESTERO\"},{\"Codigo\":\"046\",\"Descripcion\":\"POSADAS\"},{\"Codigo\":\"045\",\"Descripcion\":\"POCITOS\"},{\"Codigo\":\"078\",\"Descripcion\":\"SAN RAFAEL\"},{\"Codigo\":\"088\",\"Descripcion\":\"GENERAL DEHEZA\"},{\"Codigo\":\"034\",\"Descripcion\":\"LA QUIACA\"},{\"Codigo\":\"008\",\"Descripcion\":\"CAMPANA\"},{\"Codigo\":\"001\",\"Descripcion\":\"BS.AS.(CAPITAL)\"},{\"Codigo\":\"041\",\"Descripcion\":\"PARANA\"},{\"Codigo\":\"000\",\"Descripcion\":\"ADMINISTRACION CTRAL\"},{\"Codigo\":\"038\",\"Descripcion\":\"MENDOZA\"},{\"Codigo\":\"061\",\"Descripcion\":\"SANTA CRUZ\"},{\"Codigo\":\"073\",\"Descripcion\":\"EZEIZA\"},{\"Codigo\":\"074\",\"Descripcion\":\"TUCUMAN\"},{\"Codigo\":\"090\",\"Descripcion\":\"GENERAL PICO\"},{\"Codigo\":\"004\",\"Descripcion\":\"BARILOCHE\"},{\"Codigo\":\"015\",\"Descripcion\":\"CONCEPCION DEL URUGU\"},{\"Codigo\":\"033\",\"Descripcion\":\"LA PLATA\"},{\"Codigo\":\"040\",\"Descripcion\":\"NECOCHEA\"},{\"Codigo\":\"075\",\"Descripcion\":\"NEUQUEN\"},{\"Codigo\":\"069\",\"Descripcion\":\"VILLA CONSTITUCION\"},{\"Codigo\":\"082\",\"Descripcion\":\"BERNARDO DE YRIGOYEN\"},{\"Codigo\":\"093\",\"Descripcion\":\"RAFAELA\"},{\"Codigo\":\"010\",\"Descripcion\":\"BARRANQUERAS\"},{\"Codigo\":\"018\",\"Descripcion\":\"CORRIENTES\"},{\"Codigo\":\"023\",\"Descripcion\":\"ESQUEL\"},{\"Codigo\":\"049\",\"Descripcion\":\"RIO GRANDE\"},{\"Codigo\":\"087\",\"Descripcion\":\"CALETA OLIVIA\"},{\"Codigo\":\"020\",\"Descripcion\":\"DIAMANTE\"},{\"Codigo\":\"029\",\"Descripcion\":\"IGUAZU\"},{\"Codigo\":\"031\",\"Descripcion\":\"JUJUY\"},{\"Codigo\":\"003\",\"Descripcion\":\"BAHIA BLANCA\"},{\"Codigo\":\"076\",\"Descripcion\":\"ORAN\"},{\"Codigo\":\"086\",\"Descripcion\":\"OBERA\"},{\"Codigo\":\"026\",\"Descripcion\":\"GUALEGUAYCHU\"},{\"Codigo\":\"080\",\"Descripcion\":\"SAN ANTONIO OESTE\"},{\"Codigo\":\"084\",\"Descripcion\":\"SANTO TOME\"},{\"Codigo\":\"042\",\"Descripcion\":\"PASO DE LOS LIBRES\"},{\"Codigo\":\"052\",\"Descripcion\":\"ROSARIO\"},{\"Codigo\":\"053\",\"Descripcion\":\"SALTA\"},{\"Codigo\":\"019\",\"Descripcion\":\"PUERTO DESEADO\"},{\"Codigo\":\"058\",\"Descripcion\":\"S.MARTIN DE LOS ANDE\"},{\"Codigo\":\"079\",\"Descripcion\":\"LA RIOJA\"},{\"Codigo\":\"013\",\"Descripcion\":\"COLON\"},{\"Codigo\":\"014\",\"Descripcion\":\"COMODORO RIVADAVIA\"},{\"Codigo\":\"047\",\"Descripcion\":\"PUERTO MADRYN\"},{\"Codigo\":\"054\",\"Descripcion\":\"SAN JAVIER\"},{\"Codigo\":\"060\",\"Descripcion\":\"SAN PEDRO\"},{\"Codigo\":\"067\",\"Descripcion\":\"USHUAIA\"},{\"Codigo\":\"083\",\"Descripcion\":\"SAN LUIS\"},{\"Codigo\":\"016\",\"Descripcion\":\"CONCORDIA\"},{\"Codigo\":\"025\",\"Descripcion\":\"GOYA\"},{\"Codigo\":\"059\",\"Descripcion\":\"SAN NICOLAS\"},{\"Codigo\":\"066\",\"Descripcion\":\"TINOGASTA\"},{\"Codigo\":\"085\",\"Descripcion\":\"VILLA REGINA\"},{\"Codigo\":\"024\",\"Descripcion\":\"FORMOSA\"},{\"Codigo\":\"048\",\"Descripcion\":\"RIO GALLEGOS\"},{\"Codigo\":\"057\",\"Descripcion\":\"SAN LORENZO\"},{\"Codigo\":\"062\",\"Descripcion\":\"SANTA FE\"},{\"Codigo\":\"037\",\"Descripcion\":\"MAR DEL PLATA\"},{\"Codigo\":\"267\",\"Descripcion\":\"ZF CONCEP. DEL URUG.\"},{\"Codigo\":\"800\",\"Descripcion\":\"Aduana Desborde DJAI\"},{\"Codigo\":\"099\",\"Descripcion\":\"MULTIADUANA\"},{\"Codigo\":\"999\",\"Descripcion\":\"EXTERIOR - EXPORTAC.\"},{\"Codigo\":\"266\",\"Descripcion\":\"Z.F. CORONEL ROSALES\"},{\"Codigo\":\"258\",\"Descripcion\":\"Z.F. GENERAL PICO\"},{\"Codigo\":\"253\",\"Descripcion\":\"ZONA FRANCA RIO GALLEGOS\"},{\"Codigo\":\"094\",\"Descripcion\":\"VENADO TUERTO\"},{\"Codigo\":\"777\",\"Descripcion\":\"ADUANA CAPACI\"},{\"Codigo\":\"268\",\"Descripcion\":\"Z.F.V.CONSTITUCION\"}]");
            }

        }




        /// <summary>
        /// Logs in with Proyecto = 2 and returns the token joined to the user name. For example,
        /// token "abc" and user "juan" give "abc:juan". Unlike ObtenerTokenApiZaltano, a 4xx reply
        /// is thrown as an Exception instead of being returned as an "ERROR: " string.
        /// </summary>
        public string ObtenerTokenApiZaltano2(string usuario, string password)
        {
            //----------------
            //Armamos el Json
            //----------------

            string JsonLoginBody = JsonConvert.SerializeObject(new paramsLogin2
            {
                UserName = usuario,
                Password = password,
                Proyecto = 2
            }, Newtonsoft.Json.Formatting.Indented);


            var url = $"{ADUANA_API_URL}/mongo/api/Account/Login";



            //variable a devolver
            string Auth_Token = "";
            //pasamos a Bytes
            string contentType = "application/json";
            string method = "POST";
            byte[] postArray = Encoding.UTF8.GetBytes(JsonLoginBody);

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            WebClient httpRequest = new WebClient();
            try
            {
                //Definimos el content
                httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;

                //Ejecutamos el Request
                byte[] responseArray = httpRequest.UploadData(url, method, postArray);

                //Deserializamos el Response y obtenemos el Token
                Auth_Token = JsonConvert.DeserializeObject<Rtalogin>(Encoding.UTF8.GetString(responseArray), settings).AccessToken + ":" + usuario;
            }
            catch (WebException e)
            {
                // As in the first login, a WebException without a response goes to the caller.
                if (e.Response == null)
                    throw;
                var code = (int)(e.Response as HttpWebResponse).StatusCode;
                // As in ObtenerTokenApiZaltano, 400 is included; here the error is thrown rather
                // than returned, so the Auth_Token assignment below has no effect on what the
                // caller sees.
                if (code >= 400 && code < 500)
                {
                    // The body must be read before the Dispose on the next line, because disposing
                    // the response closes its stream.
                    var errorPostResponse = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                    e.Response.Dispose();
                    // This parse runs before the throw. A 4xx body that is not JSON therefore
                    // raises a Json.NET error here instead of the Exception below.
                    var errorPost = JsonConvert.DeserializeObject<errorPost>(errorPostResponse, settings);
                    Auth_Token = "ERROR: " + errorPost.Message;

                    // The message strips the wrapper of a single-entry array keyed by an empty
                    // name. For example, {"":["Invalid"]} becomes Invalid"]} after the first
                    // Replace and Invalid after the second.
                    throw new Exception(errorPostResponse.Replace("{\"\":[\"", "").Replace("\"]}", ""));
                }  
                else
                    throw e;
            }
            finally
            {
                // As in the first login, disposal happens on success and on every exception path.
                if (httpRequest != null)
                    httpRequest.Dispose();
            }

            return Auth_Token;
        }


        /// <summary>
        /// A GET carrying the bearer token; the Content-Type header is set even though no body is
        /// sent. The list is parsed with default settings, and any exception is rethrown to the
        /// caller.
        /// </summary>
        public List<Despachante> GetDespachantes(string token)
        {
            var url = $"{ADUANA_API_URL}/mongo/api/DespachanteImportador/GetDespachantes";



            try
            {
                var json = "";
                using (WebClient httpRequest = new WebClient())
                {
                    var contentType = "application/json";
                    httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                    httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;

                    // DownloadString throws a WebException for HTTP error statuses, and the catch
                    // below passes it on.
                    json = httpRequest.DownloadString(url);
                }

                List<Despachante> despachanteList = JsonConvert.DeserializeObject<List<Despachante>>(json);

                return despachanteList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The query fixes Busqueda to empty and the range to Desde=1 and Hasta=50, so only that
        /// range is requested. A caller needing more entries cannot change it through this method.
        /// </summary>
        public DespachanteResultado GetDespachantesPaginado(string token)
        {
            var url = $"{ADUANA_API_URL}/mongo/api/DespachanteImportador/GetDespachantesPaginado?Busqueda=&Desde=1&Hasta=50";



            try
            {
                var json = "";
                using (WebClient httpRequest = new WebClient())
                {
                    var contentType = "application/json";
                    httpRequest.Headers[HttpRequestHeader.ContentType] = contentType;
                    httpRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;

                    json = httpRequest.DownloadString(url);
                }

                // The wrapper object is parsed with default settings, matching GetDespachantes.
                var despachanteResultado = JsonConvert.DeserializeObject<DespachanteResultado>(json);

                return despachanteResultado;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
