/*
 * Uploads a company's logo image to a web API for COM clients. The caller fills in the public
 * fields and then calls UploadLogo. UploadLogo checks the fields, posts the file as multipart form
 * data, and returns true on a success status. Otherwise it returns false and puts a message in
 * LastError.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;

namespace BridaVan.eNotas
{
    /// <summary>
    /// The ProgId is the name COM clients use to create the object. AutoDispatch exposes the public
    /// members through late-bound IDispatch calls.
    /// </summary>
    [ProgId("Bridavan.eNotas.Util")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Util
    {
        public string EmpresaId = "";
        public string APIKey = "";
        public string Logotipo = "";
        public string Url = "";
        /// <summary>
        /// Only the failure paths of UploadLogo write this field.
        /// </summary>
        public string LastError = "";

        /// <summary>
        /// ComVisible(false) keeps these three overrides off the COM interface.
        /// </summary>
        [ComVisible(false)]
        public override string ToString()
        {
            return ("");
        }

        [ComVisible(false)]
        public override bool Equals(Object obj)
        {
            return (false);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return 0;
        }

        public Boolean UploadLogo()
        {
            // The checks run in order and the first failing one sets the message. A value of only
            // spaces counts as empty.
            if ( EmpresaId.Trim() == string.Empty )
            {
                this.LastError = "Id da empresa não informado!";
                return (false);
            }
            else if ( APIKey.Trim() == string.Empty )
            {
                this.LastError = "API Key não informado !";
                return (false);
            }
            else if( Url.Trim() == string.Empty )
            {
                this.LastError = "Url da API não informado!";
                return (false);
            }
            else if( Logotipo.Trim() == string.Empty )
            {
                this.LastError = "Arquivo de logotipo não informado!";
                return (false);
            }
            else if ( !File.Exists( Logotipo ) )
            {
                this.LastError = "Arquivo de logotipo não existe!";
                return (false);
            }

            try
            {
                // valores que serão enviados para a API
                Byte[] logo = File.ReadAllBytes( Logotipo );

                // The uploaded name comes from the company id alone, so id "7" gives "7.png"
                // whatever the file's real format.
                var fileName = this.EmpresaId + ".png";

                // objeto que define o arquivo logotipo
                var fileContent = new ByteArrayContent(logo);
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { FileName = fileName, Name = "logotipo" };

                // objeto que conterá o corpo da requisição
                var formDataContent = new MultipartFormDataContent();
                formDataContent.Add(fileContent, "logotipo", fileName);

                using (HttpClient client = new HttpClient())
                {

                    //define os headers necessários
                    client.DefaultRequestHeaders.Clear();
                    // The key is sent as the whole Authorization value, with no scheme prefix.
                    client.DefaultRequestHeaders.Add("Authorization", this.APIKey );
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // Url is a format string, so "a/{0}/b" with id "7" becomes "a/7/b".
                    using (HttpRequestMessage request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, string.Format(this.Url, this.EmpresaId)))
                    {

                        // configura o corpo da requisição
                        request.Content = formDataContent;

                        // Result blocks until the request finishes. A failure here arrives wrapped
                        // in an AggregateException, and the catch below records its message.
                        using (HttpResponseMessage response = client.SendAsync(request).Result)
                        {

                            // le o retorno da API para ter acesso ao JSON
                            var retorno = response.Content.ReadAsStringAsync().Result;

                            // caso algo de errado, será exibido o status da retorno
                            if (response.IsSuccessStatusCode) return(true);
                            // A non-success status is thrown so the catch turns it into LastError,
                            // for example "404 - Not Found".
                            throw new Exception(((int)response.StatusCode) + " - " + response.ReasonPhrase  );

                        }
                    }
                }
            }
            catch (Exception e1)
            {
                this.LastError = e1.Message;
                return false;
            }

        }
    }
}
