//------------------------------------------------------------------------------
// Client proxy for the PrimeReceiver web service (SOAP 1.1, document/literal,
// namespace http://tempuri.org/), in the shape of a web reference. It holds the
// methods that Program.cs calls; the address is set through Url.
//------------------------------------------------------------------------------

namespace PrimeUpload.PrimeWebService {
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PrimeReceiverSoap", Namespace="http://tempuri.org/")]
    public partial class PrimeReceiver : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// The constructor sets nothing, so every protocol setting, including the endpoint, timeout
        /// and credentials, keeps its SoapHttpClientProtocol default until the caller changes it.
        /// </summary>
        public PrimeReceiver() {
        }

        /// <summary>
        /// The attribute fixes the SOAPAction header and the wrapper element names. The string
        /// given to Invoke must equal this method's name, because Invoke looks up the attribute
        /// metadata by that name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/getLastUploadTime", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int getLastUploadTime(string username, string password, out System.DateTime company_lastime, out System.DateTime clients_lastime, out System.DateTime persons_lastime, out System.DateTime officers_lastime, out System.DateTime sharecap_lastime, out System.DateTime shareholders_lastime, out System.DateTime grpcode_lastime, out System.DateTime grpcode_details_lastime, out System.DateTime seals_lastime, out System.DateTime document_lastime, out System.DateTime asc_class_lastime, out System.DateTime asc_co_type_lastime, out System.DateTime units_lastime, out System.DateTime units_register_lastime) {
            // Only username and password go into the request. All fourteen timestamps arrive in
            // the response as out parameters.
            object[] results = this.Invoke("getLastUploadTime", new object[] {
                        username,
                        password});
            // Invoke returns the method's return value at index 0, then the out parameters from
            // index 1 in declaration order. So company maps to 1 and units_register to 14, and
            // reordering the signature shifts every mapping. Each cast throws InvalidCastException
            // if an element is not a DateTime.
            company_lastime = ((System.DateTime)(results[1]));
            clients_lastime = ((System.DateTime)(results[2]));
            persons_lastime = ((System.DateTime)(results[3]));
            officers_lastime = ((System.DateTime)(results[4]));
            sharecap_lastime = ((System.DateTime)(results[5]));
            shareholders_lastime = ((System.DateTime)(results[6]));
            grpcode_lastime = ((System.DateTime)(results[7]));
            grpcode_details_lastime = ((System.DateTime)(results[8]));
            seals_lastime = ((System.DateTime)(results[9]));
            document_lastime = ((System.DateTime)(results[10]));
            asc_class_lastime = ((System.DateTime)(results[11]));
            asc_co_type_lastime = ((System.DateTime)(results[12]));
            units_lastime = ((System.DateTime)(results[13]));
            units_register_lastime = ((System.DateTime)(results[14]));
            // The int status code is read from index 0 only after every out parameter has been
            // assigned, which C# requires before the method returns.
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveData", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int SaveData(System.Data.DataSet ds, string username, string password) {
            // The DataSet is written into the request body as XML, with its schema. The elements
            // follow this array's order: ds, username, password.
            object[] results = this.Invoke("SaveData", new object[] {
                        ds,
                        username,
                        password});
            // With no out parameters, the response array holds only the int return value.
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HandleDeletedRecords", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int HandleDeletedRecords(string username, string password, string RN_COMPANY, string RN_CLIENTS, string RN_PERSONS, string RN_OFFICERS, string RN_SHARECAP, string RN_SHAREHOLDERS, string RN_GRPCODE, string RN_GRPCODE_DETAILS, string RN_SEALS, string RN_DOCUMENT, string RN_ASC_CLASS, string RN_ASC_CO_TYPE, string RN_UNITS, string RN_UNITS_REGISTER, out string strMSG) {
            // The array order must match the signature, because Invoke serializes the elements in
            // this order. There are sixteen strings in all: the two credentials, then one string
            // per table, in the same table order as the timestamps from getLastUploadTime. strMSG
            // is not sent.
            object[] results = this.Invoke("HandleDeletedRecords", new object[] {
                        username,
                        password,
                        RN_COMPANY,
                        RN_CLIENTS,
                        RN_PERSONS,
                        RN_OFFICERS,
                        RN_SHARECAP,
                        RN_SHAREHOLDERS,
                        RN_GRPCODE,
                        RN_GRPCODE_DETAILS,
                        RN_SEALS,
                        RN_DOCUMENT,
                        RN_ASC_CLASS,
                        RN_ASC_CO_TYPE,
                        RN_UNITS,
                        RN_UNITS_REGISTER});
            // strMSG is the only out parameter, so it sits at index 1. Casting a null element to
            // string yields null rather than throwing.
            strMSG = ((string)(results[1]));
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteCompanyRecords", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int DeleteCompanyRecords(string username, string password, string CompanyCode, string AgentCode, out string retMSG) {
            // Four inputs are sent in this order: username, password, CompanyCode, AgentCode.
            // retMSG is not part of the request.
            object[] results = this.Invoke("DeleteCompanyRecords", new object[] {
                        username,
                        password,
                        CompanyCode,
                        AgentCode});
            // As in HandleDeletedRecords, the message comes back at index 1 and the int status at
            // index 0.
            retMSG = ((string)(results[1]));
            return ((int)(results[0]));
        }
    }
}
