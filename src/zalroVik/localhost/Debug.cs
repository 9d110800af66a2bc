/*
 * Client proxy that sends six strings to a SOAP web service operation named DebugInfo over HTTP,
 * either as a blocking call or as a Begin/End asynchronous pair built on the base
 * SoapHttpClientProtocol. The constructor sets the endpoint, and all three methods build their
 * request from the same attribute-described operation.
 */
namespace zalroVik.localhost {
    /// <summary>
    /// Makes the debugger step over these members instead of into them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DebugSoap", Namespace="http://dalmemex.de/webservices/")]
    public class Debug : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Sets only the default endpoint; callers may assign Url before any call to reach another
        /// server.
        /// </summary>
        public Debug() {
            this.Url = "http://localhost/elriDorWeb/Debug.asmx";
        }
        
        /// <summary>
        /// Document/literal wrapped: the arguments travel as child elements of one wrapper element
        /// in the given namespace, and the first string becomes the SOAPAction header.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dalmemex.de/webservices/DebugInfo", RequestNamespace="http://dalmemex.de/webservices/", ResponseNamespace="http://dalmemex.de/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DebugInfo(string ProgName, string ProgVersion, string ProgLizenz, string ProgComputer, string ExMessage, string exStackTrace) {
            // Argument order must match the service's parameter list; the call returns nothing.
            this.Invoke("DebugInfo", new object[] {
                        ProgName,
                        ProgVersion,
                        ProgLizenz,
                        ProgComputer,
                        ExMessage,
                        exStackTrace});
        }
        
        /// <summary>
        /// Starts the same request without blocking; the callback receives the result, and
        /// asyncState is handed back unchanged.
        /// </summary>
        public System.IAsyncResult BeginDebugInfo(string ProgName, string ProgVersion, string ProgLizenz, string ProgComputer, string ExMessage, string exStackTrace, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DebugInfo", new object[] {
                        ProgName,
                        ProgVersion,
                        ProgLizenz,
                        ProgComputer,
                        ExMessage,
                        exStackTrace}, callback, asyncState);
        }
        
        /// <summary>
        /// Needs the IAsyncResult from BeginDebugInfo; it waits for completion and surfaces any
        /// failure from the call.
        /// </summary>
        public void EndDebugInfo(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
}
