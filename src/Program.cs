/*
 * Pushes rows from a local SQL Server database to a remote PrimeReceiver web service one account
 * at a time, and can also ask that service to delete a company's records. Main turns the command
 * line into parallel lists of username, password and agent code. For each account it asks the
 * service for the last upload time of each of fourteen tables, then reads the local rows created
 * or updated since then. It sends them with SaveData, either in one call or split per table into
 * pages of at most MaxPageSize rows. After each account's upload, DoHandleDelete sends the service
 * the RN values of every local row still in scope, while the -D form skips all of this and calls
 * DoCompanyDelete once. Failures while reading input, fetching times, querying or sending end the
 * whole run; a failure in the delete step is reported and the loop goes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PrimeUpload.PrimeWebService;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;


namespace PrimeUpload
{
    /// <summary>
    /// Holds the console entry point and two helpers, with all state local to each method.
    /// DoCompanyDelete builds its own PrimeReceiver from App.config. DoHandleDelete opens its own
    /// SQL connection but reuses the PrimeReceiver that Main passes in.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Three argument forms are accepted, matching the usage text. A last argument of -S, in
        /// any case, turns off the wait for a key press after results and errors, so the program
        /// can run unattended.
        /// </summary>
        private static void Main(string[] args)
        {
            // Parallel lists indexed together: entry i of each belongs to the same account. Every
            // path that adds a username also adds one password and exactly one agent code, so the
            // three counts stay equal.
            ArrayList arrUname = new ArrayList();
            ArrayList arrPWord= new ArrayList();
            ArrayList arrAgentCode = new ArrayList();

            // With no arguments the usage is shown and the program always waits for a key, since
            // there is no -S to read.
            if (args.Length == 0)
            {
                Console.WriteLine("You must specify an input file, or username password, or delete syntax... ");
                Console.WriteLine("> PrimeUpload.exe filename [-S]");
                Console.WriteLine("> PrimeUpload.exe username password [AgentCode] [-S]");
                Console.WriteLine("> PrimeUpload.exe -D username password CompanyCode AgentCode [-S]");
                Console.ReadKey();
                return;
            }

            // When ForceTablesSplit is TRUE in any case, the upload always takes the per-table
            // path below, even if every table would fit in one call.
            bool bolForceTablesSplit = false;

            if (ConfigurationManager.AppSettings["ForceTablesSplit"] != null)
                if (ConfigurationManager.AppSettings["ForceTablesSplit"].ToUpper() == "TRUE")
                    bolForceTablesSplit = true;

            // This is the row limit per upload call, 500 unless the config sets a positive number.
            int MaxPageSize = 500;
            // Null, empty and "0" are screened out before parsing. Text that does not parse, or
            // parses to zero or less, also leaves 500, so "abc" and "-5" both give 500 while "250"
            // gives 250.
            if (ConfigurationManager.AppSettings["MaxPageSize"] != null && ConfigurationManager.AppSettings["MaxPageSize"] != "0" && ConfigurationManager.AppSettings["MaxPageSize"] != "")
            {
                int iMaxPageSize;
                if (int.TryParse(ConfigurationManager.AppSettings["MaxPageSize"], out iMaxPageSize) && iMaxPageSize > 0)
                    MaxPageSize = iMaxPageSize;
            }

            bool bKeepConsoleAlive = true;

            // Checked before any form is parsed, so -S also counts as a positional argument in the
            // length checks that follow.
            if (args[args.Length - 1].ToUpper() == "-S") bKeepConsoleAlive = false;

            // -D is matched case-sensitively, unlike -S. In this form the run ends after one
            // delete request and no upload takes place.
            if (args[0] == "-D")
            {
                // Accepts exactly five arguments, or six only when the sixth is -S. So "-D u p C
                // A" and "-D u p C A -S" pass, while "-D u p C A X" shows the usage and waits for
                // a key.
                if (args.Length < 5 || args.Length > 6 || (args.Length == 6 && bKeepConsoleAlive))
                {
                    Console.WriteLine("You must specify an input file, or username password, or delete syntax... ");
                    Console.WriteLine("> PrimeUpload.exe filename [-S]");
                    Console.WriteLine("> PrimeUpload.exe username password [AgentCode] [-S]");
                    Console.WriteLine("> PrimeUpload.exe -D username password CompanyCode AgentCode [-S]");
                    Console.ReadKey();
                    return;
                }

                string username = args[1];
                string password = args[2];
                string CompanyCode  = args[3];
                string AgentCode = args[4];

                Console.WriteLine("ATTEMPTING TO DELETE SPECIFIED LOCAL DATA");
                string strError = "";
                // strError is set only when reading the service URL or creating the PrimeReceiver
                // fails; the service's own reply is printed inside DoCompanyDelete.
                DoCompanyDelete(username, password, CompanyCode, AgentCode, out strError);

                if (strError != "")
                    Console.WriteLine(strError);
                else
                    Console.WriteLine("COMPLETED PRIME DATA DELETE.  Press any key. ");

                if (bKeepConsoleAlive) Console.ReadKey();

                return;
            }

            Console.WriteLine("ATTEMPTING TO SEND LOCAL DATA TO REMOTE SERVER");
           
            // The first argument is read as an input file only if a file by that name exists;
            // otherwise the arguments themselves are the credentials.
            if (File.Exists(args[0]))
            {
                
                try
                {
                    // Opening or reading failures are caught below and end the run before any
                    // account is processed.
                    StreamReader sr = new StreamReader(args[0]);
                    string line = "";
                    // Each non-blank line must be username|password|agentcode. One malformed line
                    // aborts the run before any account is processed, even if earlier lines were
                    // valid.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line != null && line.Trim() != "")
                        {
                            // Exactly three fields are required. A line with no agent code must
                            // still end with a '|', as in "user|pwd|", which splits into "user",
                            // "pwd" and an empty string. An extra '|' inside a password makes the
                            // line fail.
                            if (line.Split('|').Length != 3)
                            {
                                Console.WriteLine("Format error in input file... login spec not seperated by '|' or not enough fields ");
                                if (bKeepConsoleAlive) Console.ReadKey();
                                return;
                            }

                            // Fields are stored as split, untrimmed; only the blank-line check
                            // above trims.
                            arrUname.Add(line.Split('|')[0]);
                            arrPWord.Add(line.Split('|')[1]);
                            arrAgentCode.Add(line.Split('|')[2]);
                        }
                    }
                    sr.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Could not read input file...  " + ex.Message);
                    if (bKeepConsoleAlive) Console.ReadKey();
                    return;
                }
            }
            else // file didnt exist, so assume the uname pwd was supplied as args
            {
                // Four arguments are read as username, password, agent code and a fourth that is
                // not checked. Three arguments give an agent code unless the third is -S, so "user
                // pwd -S" yields none and "user pwd A1" yields A1. Five or more arguments fall
                // through with no agent code.
                if (args.Length == 4 )
                {
                    arrAgentCode.Add(args[2]);
                }
                else if (args.Length == 3 )
                {
                    if (args[2].ToUpper() != "-S")
                        arrAgentCode.Add(args[2]);                    
                }
                else if (args.Length < 2)
                {
                    // Only one argument was given and no file by that name exists, so there is no
                    // password to use.
                    Console.WriteLine("Username and password must be supplied as parameters to the PrimeUpload application... eg PrimeUpload myname pwd ");
                    if (bKeepConsoleAlive) Console.ReadKey();
                    return;
                }


                arrUname.Add(args[0]);
                arrPWord.Add(args[1]);
                // Keeps the three lists the same length. When no agent code was given, an empty
                // string is stored, and later it turns off every AGENT_CODE filter so all rows in
                // scope are read.
                if (arrAgentCode.Count < arrUname.Count)
                    arrAgentCode.Add("");
                
            }


            string url = "" ;
            try
            {
                // The URL comes from the PrimeWebService app setting. It is used for this run's
                // PrimeReceiver and in every message that names the service.
                url = ConfigurationManager.AppSettings["PrimeWebService"];
            }
            catch
            {
                Console.WriteLine("Could not read WebService location from App.Config file...");
                if (bKeepConsoleAlive) Console.ReadKey();
                return;
            }



            Console.WriteLine("Connecting to Web Service: " + url);
            PrimeReceiver WS;

            try
            {
                // Only the object is created and its Url set here; the first request to the
                // service is the getLastUploadTime call inside the loop.
                WS = new PrimeReceiver();
                WS.Url = url;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not connect to WS at (" + url + ") ::" + ex.Message);
                if (bKeepConsoleAlive) Console.ReadKey();
                return;
            }

            // One last-upload time per table, refilled by the service for each account in turn.
            // DateTime.MinValue after the call means no time filter is applied to that table, so
            // all its rows in scope are read.
            DateTime company_lastime = DateTime.MinValue;
            DateTime clients_lastime = DateTime.MinValue;
            DateTime persons_lastime = DateTime.MinValue;
            DateTime officers_lastime = DateTime.MinValue;
            DateTime sharecap_lastime = DateTime.MinValue;
            DateTime shareholders_lastime = DateTime.MinValue;
            DateTime grpcode_lastime = DateTime.MinValue;
            DateTime grpcode_details_lastime = DateTime.MinValue;
            DateTime seals_lastime = DateTime.MinValue;
            DateTime document_lastime = DateTime.MinValue;
            DateTime asc_class_lastime = DateTime.MinValue;
            DateTime asc_co_type_lastime = DateTime.MinValue;
            DateTime units_lastime = DateTime.MinValue;
            DateTime units_register_lastime = DateTime.MinValue;


            // Each account runs the full cycle in order: fetch times, read local rows over a fresh
            // connection, upload, then send delete lists. ds and the connection are created inside
            // the loop, so no rows carry from one account to the next.
            for (int i = 0; i < arrUname.Count; i++)
            {

                // Index i lines up across the three lists, so these three values belong to the
                // same account.
                string struname = arrUname[i].ToString();
                string strpwrd = arrPWord[i].ToString();
                string strAgentCode = arrAgentCode[i].ToString();

                Console.WriteLine("PROCESSING " + (i+1).ToString() + " of " + arrUname.Count + ". UN:" + struname + "; AgentCode:" + strAgentCode);
                
                int iRes;



                try
                {
                    Console.WriteLine("getting previous upload Date/Time (UTC) data...");
                    // Returns 0 on success. Any other code ends the whole run, including accounts
                    // not yet processed, and the fourteen out values overwrite those from the
                    // previous account.
                    iRes = WS.getLastUploadTime(struname, strpwrd
                      , out company_lastime
                      , out clients_lastime
                      , out persons_lastime
                      , out officers_lastime
                      , out sharecap_lastime
                      , out shareholders_lastime
                      , out grpcode_lastime
                      , out grpcode_details_lastime
                      , out seals_lastime
                      , out document_lastime
                      , out asc_class_lastime
                      , out asc_co_type_lastime
                      , out units_lastime
                      , out units_register_lastime
                  );

                    // Checked inside the try, so both a nonzero code and an exception end the run
                    // with the service URL in the message.
                    if (iRes != 0)
                    {
                        Console.WriteLine("Error getting Prime upload times from (" + url + ") ::" + iRes);
                        if (bKeepConsoleAlive) Console.ReadKey();
                        return;
                    }

                    // ToLocalTime treats values of Kind Utc or Unspecified as UTC and shifts them
                    // to this machine's time zone, the same conversion the queries below use.
                    Console.WriteLine("COMPANY Last Time: " + company_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; CLIENTS Last Time: " + clients_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; PERSONS Last Time: " + persons_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; OFFICERS Last Time: " + officers_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; SHARECAP Last Time: " + sharecap_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; SHAREHOLDERS Last Time: " + shareholders_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; GRPCODE Last Time: " + grpcode_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; GRPCODE_DETAILS Last Time: " + grpcode_details_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; SEALS Last Time: " + seals_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; DOCUMENT Last Time: " + document_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; ASC_CLASS Last Time: " + asc_class_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; ASC_CO_TYPE Last Time: " + asc_co_type_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; UNITS Last Time: " + units_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        + "; UNITS_REGISTER Last Time: " + units_register_lastime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")
                        );


                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error getting Prime upload times from (" + url + ") ::" + ex.Message);
                    if (bKeepConsoleAlive) Console.ReadKey();
                    return;
                }

                SqlCommand SQLcmd;
                SqlConnection cn;
                // Each table read below is filled into this set under an upper-case name. The send
                // logic later looks tables up by that name and, in the split path, by their index
                // in fill order.
                DataSet ds = new DataSet("Prime_Data");
                try
                {
                    Console.WriteLine("Connecting to local database...");
                    // A new connection per account, closed in the finally after the reads. A
                    // missing PrimeLocal connection string throws here and ends the run.
                    cn = new SqlConnection(ConfigurationManager.ConnectionStrings["PrimeLocal"].ConnectionString);
                    cn.Open();
                    SQLcmd = cn.CreateCommand();
                    // The single @AgentCode parameter is added once and stays on SQLcmd for every
                    // query below, whether or not the query text uses it.
                    SQLcmd.Parameters.AddWithValue("@AgentCode", strAgentCode);

                }
                catch (Exception ex)
                {
                    Console.WriteLine("error opening Sql connect: " + ex.Message);
                    if (bKeepConsoleAlive) Console.ReadKey();
                    return;
                }

                // Declared outside the try so the catch can print whichever query was last
                // assigned.
                string strSQL = "";
 
                try
                {
                    Console.WriteLine("Retreiving local COMPANY data...");
                    // ROW_NUMBER numbers the selected rows 1..n in UPDATED_ON order, after the
                    // WHERE filter is applied. The split path pages on this RowNum column, so the
                    // numbers run without gaps over exactly the rows that were read.
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from company ";
                    string strWHERE = "";

                    // Added only when the service returned a real time. The test uses >=, so a row
                    // stamped exactly at the last time is read again. The time is converted to
                    // local time and embedded as a 'yyyyMMdd HH:mm:ss' literal.
                    if (company_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + company_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + company_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // Each clause ends with "AND ", so any combination of clauses can be appended
                    // before the tail is trimmed.
                    if (strAgentCode != "")
                        strWHERE = strWHERE + "AGENT_CODE = @AgentCode AND ";

                    
                    // Remove(Length - 4) strips the trailing "AND " (four characters), keeping the
                    // space before it. So "AGENT_CODE = @AgentCode AND " becomes "AGENT_CODE =
                    // @AgentCode ". When neither filter applies, strWHERE stays empty and every
                    // company row is read.
                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);

                    // Rows come back in the same UPDATED_ON order that RowNum follows.
                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;
     
                    SqlDataAdapter daUtility = new SqlDataAdapter(SQLcmd);
                    // Fill creates the COMPANY table in ds from the command's current text and its
                    // @AgentCode parameter.
                    daUtility.Fill(ds, "COMPANY");

                    // The counts printed for each table are the same counts that decide below
                    // between one call and the split path.
                    Console.WriteLine( ">>>>Found " + ds.Tables["COMPANY"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local CLIENTS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from clients ";
                    strWHERE = "";
                    if (clients_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + clients_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + clients_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                     // Clients are always limited to codes used as clientcode in company, so this
                     // WHERE is never empty. With an agent code, only that agent's companies
                     // count.
                     strWHERE = strWHERE + "CODE in (select clientcode from company ";
                     if (strAgentCode != "")
                         strWHERE = strWHERE + "where AGENT_CODE = @AgentCode ";
                     strWHERE = strWHERE + ") AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);

                    strSQL += " order by UPDATED_ON asc ";

                    SQLcmd.CommandText = strSQL;
                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "CLIENTS");
                    Console.WriteLine(">>>>Found " + ds.Tables["CLIENTS"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local PERSONS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from persons ";
                    strWHERE = "";
                    if (persons_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + persons_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + persons_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // A person is in scope as a shareholder or officer of an in-scope company. A
                    // person also qualifies when any of GROUP_COD1..3 names a GRPCODE group whose
                    // code also appears as a shareholder code. The agent code narrows every branch
                    // to that agent's companies; without it any shareholder or officer qualifies,
                    // so this WHERE is never empty.
                    if (strAgentCode != "")
                    {
                        strWHERE = strWHERE + "(code in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) OR ";
                        strWHERE = strWHERE + " code in (select code from officers where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) OR ";
                        strWHERE = strWHERE + " GROUP_COD1 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) ) OR ";
                        strWHERE = strWHERE + " GROUP_COD2 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) ) OR ";
                        strWHERE = strWHERE + " GROUP_COD3 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) ) ";
                        strWHERE = strWHERE + ") AND ";
                    }
                    else
                    {
                        strWHERE = strWHERE + "(code in (select code from shareholders) OR ";
                        strWHERE = strWHERE + " code in (select code from officers) OR ";
                        strWHERE = strWHERE + " GROUP_COD1 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders) ) OR ";
                        strWHERE = strWHERE + " GROUP_COD2 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders) ) OR ";
                        strWHERE = strWHERE + " GROUP_COD3 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders) ) ";
                        strWHERE = strWHERE + ") AND ";
                    }

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;
                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "PERSONS");
                    Console.WriteLine(">>>>Found " + ds.Tables["PERSONS"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local OFFICERS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from officers ";
                    strWHERE = "";
                    if (officers_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + officers_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + officers_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // Officers, share capital, shareholders, seals, documents, units and units
                    // register all use this same CO_CODE scope, and with no agent code and no time
                    // filter every row is read.
                    if (strAgentCode != "")
                        strWHERE = strWHERE + "CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "OFFICERS");
                    Console.WriteLine(">>>>Found " + ds.Tables["OFFICERS"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local SHARECAP data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from ShareCap ";
                    strWHERE = "";
                    if (sharecap_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + sharecap_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + sharecap_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // Same company scope as OFFICERS.
                    if (strAgentCode != "")
                        strWHERE = strWHERE + "CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "SHARECAP");
                    Console.WriteLine(">>>>Found " + ds.Tables["SHARECAP"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local SHAREHOLDERS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from ShareHolders ";
                    strWHERE = "";
                    if (shareholders_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + shareholders_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + shareholders_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // Same company scope as OFFICERS.
                    if (strAgentCode != "")
                        strWHERE = strWHERE + "CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "SHAREHOLDERS");
                    Console.WriteLine(">>>>Found " + ds.Tables["SHAREHOLDERS"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local GRPCODE data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from GrpCode ";
                    strWHERE = "";
                    if (grpcode_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + grpcode_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + grpcode_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // Group codes are always limited to codes that appear in shareholders, so this
                    // WHERE is never empty; GRPCODE_DETAILS below uses the identical rule.
                    if (strAgentCode != "")
                    {
                        strWHERE = strWHERE + " (GROUPCODE  in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode))) AND ";
                    }
                    else
                    {
                        strWHERE = strWHERE + " (GROUPCODE in (select code from shareholders)) AND ";
                    }


                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "GRPCODE");
                    Console.WriteLine(">>>>Found " + ds.Tables["GRPCODE"].Rows.Count + " records to transfer.");


                    Console.WriteLine("Retreiving local GRPCODE_DETAILS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from GRPCODE_DETAILS ";
                    strWHERE = "";
                    if (grpcode_details_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + grpcode_details_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + grpcode_details_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    if (strAgentCode != "")
                    {
                        strWHERE = strWHERE + " (GROUPCODE  in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode))) AND ";
                    }
                    else
                    {
                        strWHERE = strWHERE + " (GROUPCODE in (select code from shareholders)) AND ";
                    }


                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "GRPCODE_DETAILS");
                    Console.WriteLine(">>>>Found " + ds.Tables["GRPCODE_DETAILS"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local SEALS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from SEALS ";
                    strWHERE = "";
                    if (seals_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + seals_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + seals_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    if (strAgentCode != "")
                        strWHERE = strWHERE + "CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "SEALS");
                    Console.WriteLine(">>>>Found " + ds.Tables["SEALS"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local DOCUMENT data... ");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from DOCUMENT ";
                    strWHERE = "";
                    if (document_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + document_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + document_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    if (strAgentCode != "")
                        strWHERE = strWHERE + "CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "DOCUMENT");
                    Console.WriteLine(">>>>Found " + ds.Tables["DOCUMENT"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local ASC_CLASS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from ASC_CLASS ";
                    strWHERE = "";
                    if (asc_class_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + asc_class_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + asc_class_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // Class rows are matched through the ASC_CLASS column of the agent's
                    // companies; without an agent code every class row is in scope.
                    if (strAgentCode != "")
                        strWHERE = strWHERE + " CLASS_CODE in (select ASC_CLASS from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "ASC_CLASS");
                    Console.WriteLine(">>>>Found " + ds.Tables["ASC_CLASS"].Rows.Count + " records to transfer.");

                    Console.WriteLine("Retreiving local ASC_CO_TYPE data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from ASC_CO_TYPE ";
                    strWHERE = "";
                    if (asc_co_type_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + asc_co_type_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + asc_co_type_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    // ASC_CO_TYPE rows are matched on their CLASS_CODE column against
                    // COMPANY.ASC_CO_TYP.
                    if (strAgentCode != "")
                        strWHERE = strWHERE + " CLASS_CODE in (select ASC_CO_TYP from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "ASC_CO_TYPE");
                    Console.WriteLine(">>>>Found " + ds.Tables["ASC_CO_TYPE"].Rows.Count + " records to transfer.");


                    // UNITS and UNITS_REGISTER are read last, so they are the last two tables in
                    // ds and the last ones sent in the split path.
                    Console.WriteLine("Retreiving local UNITS data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from UNITS ";
                    strWHERE = "";
                    if (units_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + units_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + units_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    if (strAgentCode != "")
                        strWHERE = strWHERE + "CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "UNITS");
                    Console.WriteLine(">>>>Found " + ds.Tables["UNITS"].Rows.Count + " records to transfer.");


                    Console.WriteLine("Retreiving local UNITS_REGISTER data...");
                    strSQL = "select ROW_NUMBER() OVER(ORDER BY UPDATED_ON ASC) as RowNum, * from UNITS_REGISTER ";
                    strWHERE = "";
                    if (units_register_lastime != DateTime.MinValue)
                        strWHERE = strWHERE + "(UPDATED_ON >= '" + units_register_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss")
                            + "' OR CREATED_ON >= '" + units_register_lastime.ToLocalTime().ToString("yyyyMMdd HH:mm:ss") + "') AND ";

                    if (strAgentCode != "")
                        strWHERE = strWHERE + "CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) AND ";

                    if (strWHERE != "")
                        strSQL = strSQL + " WHERE " + strWHERE.Remove(strWHERE.Length - 4);


                    strSQL += " order by UPDATED_ON asc ";


                    SQLcmd.CommandText = strSQL;

                    daUtility = new SqlDataAdapter(SQLcmd);
                    daUtility.Fill(ds, "UNITS_REGISTER");

                    Console.WriteLine(">>>>Found " + ds.Tables["UNITS_REGISTER"].Rows.Count + " records to transfer.");

                }
                catch (Exception ex)
                {
                    // strSQL still holds the query that was running, so the message shows which
                    // table's read failed.
                    Console.WriteLine("error getting local data for upload: " + ex.Message + ":: " + strSQL);
                    if (bKeepConsoleAlive) Console.ReadKey();
                    return;
                }
                finally
                {
                    // Runs on both the success and failure paths, closing the per-account
                    // connection before any upload starts.
                    SQLcmd.Connection.Close();
                }

                // When every table is empty nothing is uploaded, but the delete lists are still
                // sent below.
                if (ds.Tables["COMPANY"].Rows.Count == 0
                    && ds.Tables["CLIENTS"].Rows.Count == 0
                   && ds.Tables["PERSONS"].Rows.Count == 0
                   && ds.Tables["OFFICERS"].Rows.Count == 0
                   && ds.Tables["SHARECAP"].Rows.Count == 0
                   && ds.Tables["SHAREHOLDERS"].Rows.Count == 0
                   && ds.Tables["GRPCODE"].Rows.Count == 0
                   && ds.Tables["GRPCODE_DETAILS"].Rows.Count == 0
                   && ds.Tables["SEALS"].Rows.Count == 0
                   && ds.Tables["DOCUMENT"].Rows.Count == 0
                   && ds.Tables["ASC_CLASS"].Rows.Count == 0
                   && ds.Tables["ASC_CO_TYPE"].Rows.Count == 0
                   && ds.Tables["UNITS"].Rows.Count == 0
                   && ds.Tables["UNITS_REGISTER"].Rows.Count == 0
                   )
                {
                    Console.WriteLine("No data to send...");
                }
                else if (!bolForceTablesSplit &&  ds.Tables["COMPANY"].Rows.Count <= MaxPageSize
                    && ds.Tables["CLIENTS"].Rows.Count <= MaxPageSize 
                   && ds.Tables["PERSONS"].Rows.Count <= MaxPageSize
                   && ds.Tables["OFFICERS"].Rows.Count <= MaxPageSize
                   && ds.Tables["SHARECAP"].Rows.Count <= MaxPageSize
                   && ds.Tables["SHAREHOLDERS"].Rows.Count <= MaxPageSize
                   && ds.Tables["GRPCODE"].Rows.Count <= MaxPageSize
                   && ds.Tables["GRPCODE_DETAILS"].Rows.Count <= MaxPageSize
                   && ds.Tables["SEALS"].Rows.Count <= MaxPageSize
                   && ds.Tables["DOCUMENT"].Rows.Count <= MaxPageSize
                   && ds.Tables["ASC_CLASS"].Rows.Count <= MaxPageSize
                   && ds.Tables["ASC_CO_TYPE"].Rows.Count <= MaxPageSize
                   && ds.Tables["UNITS"].Rows.Count <= MaxPageSize
                   && ds.Tables["UNITS_REGISTER"].Rows.Count <= MaxPageSize
                    )
                {
                
                    // Reached only when the split is not forced and every table has at most
                    // MaxPageSize rows, so all fourteen tables go in one SaveData call. With the
                    // default 500, tables of 500 and 12 rows go together, but one table of 501
                    // sends every table down the split path.
                    try
                    {
                        Console.WriteLine("sending all data to web service...");
                        // SaveData returns 0 on success; any other code, like an exception, ends
                        // the whole run.
                        iRes = WS.SaveData(ds, struname, strpwrd);
                        if (iRes != 0)
                        {
                            Console.WriteLine("Error sending Prime data to (" + url + ") ::" + iRes);
                            if (bKeepConsoleAlive) Console.ReadKey();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Could not send Prime data to (" + url + ") ::" + ex.Message);
                        if (bKeepConsoleAlive) Console.ReadKey();
                        return;
                    }
                 
                    Console.WriteLine(" ");
                    Console.WriteLine(" ");
                }
                else // data possibly too large for one service call
                {

                    Console.WriteLine("Lots of data, splitting into smaller units...");

                    // One pass per table in ds, in fill order. Every table is sent, empty ones
                    // included, in its own call or calls.
                    for (int d = 0; d < ds.Tables.Count; d++)
                    {

                        // Copies the whole set, then drops every table except index d, so ds2 ends
                        // up holding only table d at index 0.
                        DataSet ds2 = ds.Copy();


                        // Removal goes from the last index down, so removing a table never shifts
                        // the index of one still to be checked; counting up would skip tables.
                        int itab = ds2.Tables.Count - 1;
                        while (itab >= 0)
                        {


                            if (itab != d)
                                ds2.Tables.RemoveAt(itab);
                            itab--;
                        }

                        // Only tables larger than MaxPageSize are paged; a table of exactly
                        // MaxPageSize rows goes in one call below.
                        if (ds2.Tables[0].Rows.Count > MaxPageSize)
                        {
                            // Pages run while the page start is below the row count. For 1200 rows
                            // and MaxPageSize 500, steps 0, 1 and 2 give RowNum ranges 1–500,
                            // 501–1000 and 1001–1500, and the last page holds the remaining 200
                            // rows.
                            for (int pageStep = 0; pageStep * MaxPageSize < ds2.Tables[0].Rows.Count; pageStep++)
                            {

                                int from = pageStep * MaxPageSize + 1;
                                int to = ((pageStep + 1) * MaxPageSize);

                                // RowFilter on the table's DefaultView selects rows by the RowNum
                                // column from the query and is replaced on each page. ToTable
                                // copies just the filtered rows into a new table for ds3.
                                DataView dv = ds2.Tables[0].DefaultView;
                                dv.RowFilter = "RowNum >= " + from + " and RowNum <= " + to;

                                // Each page travels in its own new DataSet holding just that one
                                // table.
                                DataSet ds3 = new DataSet();
                                ds3.Tables.Add(dv.ToTable());
                                try
                                {

                                    // The upper bound shown is capped at the row count, so the
                                    // last page of 1200 rows prints 1001 to 1200.
                                    Console.WriteLine("sending " + ds2.Tables[0].TableName + " split up data (" +
                                        from
                                        + " to " +
                                        (to < ds2.Tables[0].Rows.Count ? to : ds2.Tables[0].Rows.Count)
                                        + ") to web service...");
                                    // A failed page ends the whole run, leaving later pages and
                                    // tables unsent.
                                    iRes = WS.SaveData(ds3, struname, strpwrd);
                                    if (iRes != 0)
                                    {
                                        Console.WriteLine("Error sending Prime data to (" + url + ") ::" + iRes);
                                        if (bKeepConsoleAlive) Console.ReadKey();
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Could not send Prime data to (" + url + ") ::" + ex.Message);
                                    if (bKeepConsoleAlive) Console.ReadKey();
                                    return;
                                }

                            }


                        }
                        else
                        {

                            // Tables within MaxPageSize, empty ones included, are sent whole in
                            // ds2.
                            try
                            {
                                Console.WriteLine("sending " + ds2.Tables[0].TableName + " data (" + ds2.Tables[0].Rows.Count + " rows) to web service...");
                                iRes = WS.SaveData(ds2, struname, strpwrd);
                                if (iRes != 0)
                                {
                                    Console.WriteLine("Error sending Prime data to (" + url + ") ::" + iRes);
                                    if (bKeepConsoleAlive) Console.ReadKey();
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Could not send Prime data to (" + url + ") ::" + ex.Message);
                                if (bKeepConsoleAlive) Console.ReadKey();
                                return;
                            }
                        }


                    }

                }

                // Runs after every account's upload, even when nothing was sent. A failure here is
                // printed, with a pause unless -S, but the loop continues to the next account.
                string strDeleteError = "";
                DoHandleDelete(WS, strAgentCode, struname, strpwrd, out strDeleteError);
                if (strDeleteError != "")
                {
                    Console.WriteLine(strDeleteError);

                    if (bKeepConsoleAlive) Console.ReadKey();
                }

            }



            // Reached only when every account got through its upload; the wait for a key honours
            // -S.
            Console.WriteLine("COMPLETED PRIME DATA TRANSFER.  Press any key. ");
            if (bKeepConsoleAlive) Console.ReadKey();
            
        }

        


        /// <summary>
        /// Sends one DeleteCompanyRecords request for the given company and agent codes, using its
        /// own PrimeReceiver built from the same PrimeWebService setting Main uses. error is filled
        /// only when reading the setting or creating the object fails. After the request, the
        /// outcome is shown only through the printed retMSG.
        /// </summary>
        static void DoCompanyDelete(string username, string password, string CompanyCode, string AgentCode, out string error)
        {
            error = "";
            string url = "";
            try
            {
                url = ConfigurationManager.AppSettings["PrimeWebService"];
            }
            catch
            {
                error = "Could not read WebService location from App.Config file...";
                return;
            }

            Console.WriteLine("Connecting to Web Service: " + url);
            PrimeReceiver WS;
            try
            {
                WS = new PrimeReceiver();
                WS.Url = url;
            }
            catch (Exception ex)
            {
                error = "Could not connect to WS at (" + url + ") ::" + ex.Message;
                return;
            }

            string retMSG = "";
            int iRes = WS.DeleteCompanyRecords(username, password, CompanyCode, AgentCode, out retMSG);
            Console.WriteLine(retMSG);
            

        }

        /// <summary>
        /// Collects the RN column of every local row, for each of the fourteen tables, in the same
        /// agent scope Main uses for uploads but without any time filter. It sends the fourteen
        /// lists in one HandleDeletedRecords call through the caller's PrimeReceiver. If the local
        /// reads fail, error is set and the service is not called.
        /// </summary>
        static void DoHandleDelete(PrimeReceiver WS, string strAgentCode, string UN, string PW, out string error)
        {
            error = "";
            Console.WriteLine("Handling Server Delete of locally deleted records.");

            // One list per table, passed to HandleDeletedRecords in this order; a table with no
            // rows in scope sends an empty string.
            string RN_COMPANY = "";
            string RN_CLIENTS = "";
            string RN_PERSONS = "";
            string RN_OFFICERS = "";
            string RN_SHARECAP = "";
            string RN_SHAREHOLDERS = "";
            string RN_GRPCODE = "";
            string RN_GRPCODE_DETAILS = "";
            string RN_SEALS = "";
            string RN_DOCUMENT = "";
            string RN_ASC_CLASS = "";
            string RN_ASC_CO_TYPE = "";
            string RN_UNITS = "";
            string RN_UNITS_REGISTER = "";
            
            string strSQL;
            SqlCommand SQLcmd;
            try
            {
                SqlConnection cn;
                cn = new SqlConnection(ConfigurationManager.ConnectionStrings["PrimeLocal"].ConnectionString);
                cn.Open();
                SQLcmd = cn.CreateCommand();
                // Same single-parameter pattern as Main: @AgentCode stays on the command for every
                // query that follows.
                SQLcmd.Parameters.AddWithValue("@AgentCode", strAgentCode);

            }
            catch (Exception ex)
            {
                error = "error opening Sql connection for delete handler: " + ex.Message;
                return;
            }

            try
            {
                DataSet ds = new DataSet();
                // No time filter here, so the list covers every current row in scope, not only
                // changed ones.
                strSQL = "select RN from company ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where AGENT_CODE = @AgentCode ";

                SQLcmd.CommandText = strSQL;

                SqlDataAdapter daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                // After the loop the trailing comma is removed: for RN values 3, 7 and 9 the
                // string builds up as "3,7,9," and ends as "3,7,9". The row-count check keeps
                // Remove from running on an empty string.
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_COMPANY = RN_COMPANY + dr["RN"].ToString() + ",";
                    }
                    RN_COMPANY = RN_COMPANY.Remove(RN_COMPANY.Length - 1);
                }

                ds = new DataSet();
                // Unlike COMPANY, CLIENTS always has a WHERE, because rows qualify only through
                // company.clientcode, as in Main.
                strSQL = "select RN from CLIENTS where ";
                if (strAgentCode != "")
                    strSQL = strSQL + "CODE in (select clientcode from company where AGENT_CODE = @AgentCode) ";
                else
                    strSQL = strSQL + "CODE in (select clientcode from company) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_CLIENTS = RN_CLIENTS + dr["RN"].ToString() + ",";
                    }
                    RN_CLIENTS = RN_CLIENTS.Remove(RN_CLIENTS.Length - 1);
                }


                ds = new DataSet();
                // Selects every column, but only RN is read from the result; the scope rules
                // repeat those of the PERSONS upload query.
                strSQL = "select * from PERSONS where ";

                if (strAgentCode != "")
                {
                    strSQL = strSQL + "(code in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) or ";
                    strSQL = strSQL + " code in (select code from officers where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) or ";
                    strSQL = strSQL + " GROUP_COD1 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) ) OR ";
                    strSQL = strSQL + " GROUP_COD2 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) ) OR ";
                    strSQL = strSQL + " GROUP_COD3 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode)) ) ";
                    strSQL = strSQL + ") ";

                }
                else
                {
                    strSQL = strSQL + "(code in (select code from shareholders) or code in (select code from officers) or ";
                    strSQL = strSQL + " GROUP_COD1 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders) ) OR ";
                    strSQL = strSQL + " GROUP_COD2 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders) ) OR ";
                    strSQL = strSQL + " GROUP_COD3 IN (select GROUPCODE from GRPCODE where GROUPCODE in (select code from shareholders) ) ";
                    strSQL = strSQL + ")  ";

                }


                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_PERSONS = RN_PERSONS + dr["RN"].ToString() + ",";
                    }
                    RN_PERSONS = RN_PERSONS.Remove(RN_PERSONS.Length - 1);

                }


                ds = new DataSet();
                // Same CO_CODE scope as the upload queries; without an agent code every row is
                // listed.
                strSQL = "select RN from OFFICERS ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_OFFICERS = RN_OFFICERS + dr["RN"].ToString() + ",";
                    }
                    RN_OFFICERS = RN_OFFICERS.Remove(RN_OFFICERS.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from SHARECAP ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_SHARECAP = RN_SHARECAP + dr["RN"].ToString() + ",";
                    }
                    RN_SHARECAP = RN_SHARECAP.Remove(RN_SHARECAP.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from SHAREHOLDERS ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_SHAREHOLDERS = RN_SHAREHOLDERS + dr["RN"].ToString() + ",";
                    }
                    RN_SHAREHOLDERS = RN_SHAREHOLDERS.Remove(RN_SHAREHOLDERS.Length - 1);

                }


                ds = new DataSet();
                // GRPCODE and GRPCODE_DETAILS always carry the shareholder-code rule, as in the
                // upload queries.
                strSQL = "select RN from GRPCODE where ";

                if (strAgentCode != "")
                {
                    strSQL = strSQL + " (GROUPCODE  in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode))) ";
                }
                else
                {
                    strSQL = strSQL + " (GROUPCODE in (select code from shareholders)) ";
                }


                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_GRPCODE = RN_GRPCODE + dr["RN"].ToString() + ",";
                    }
                    RN_GRPCODE = RN_GRPCODE.Remove(RN_GRPCODE.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from GRPCODE_DETAILS where ";

                if (strAgentCode != "")
                {
                    strSQL = strSQL + " (GROUPCODE  in (select code from shareholders where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode))) ";
                }
                else
                {
                    strSQL = strSQL + " (GROUPCODE in (select code from shareholders)) ";
                }


                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_GRPCODE_DETAILS = RN_GRPCODE_DETAILS + dr["RN"].ToString() + ",";
                    }
                    RN_GRPCODE_DETAILS = RN_GRPCODE_DETAILS.Remove(RN_GRPCODE_DETAILS.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from SEALS ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_SEALS = RN_SEALS + dr["RN"].ToString() + ",";
                    }
                    RN_SEALS = RN_SEALS.Remove(RN_SEALS.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from DOCUMENT ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_DOCUMENT = RN_DOCUMENT + dr["RN"].ToString() + ",";
                    }
                    RN_DOCUMENT = RN_DOCUMENT.Remove(RN_DOCUMENT.Length - 1);

                }


                ds = new DataSet();
                // Class and company-type rows follow the same COMPANY column matches as the upload
                // queries.
                strSQL = "select RN from ASC_CLASS ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CLASS_CODE in (select ASC_CLASS from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_ASC_CLASS = RN_ASC_CLASS + dr["RN"].ToString() + ",";
                    }
                    RN_ASC_CLASS = RN_ASC_CLASS.Remove(RN_ASC_CLASS.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from ASC_CO_TYPE ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CLASS_CODE in (select ASC_CO_TYP from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_ASC_CO_TYPE = RN_ASC_CO_TYPE + dr["RN"].ToString() + ",";
                    }
                    RN_ASC_CO_TYPE = RN_ASC_CO_TYPE.Remove(RN_ASC_CO_TYPE.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from UNITS ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_UNITS = RN_UNITS + dr["RN"].ToString() + ",";
                    }
                    RN_UNITS = RN_UNITS.Remove(RN_UNITS.Length - 1);

                }


                ds = new DataSet();
                strSQL = "select RN from UNITS_REGISTER ";
                if (strAgentCode != "")
                    strSQL = strSQL + " where CO_CODE in (select CODE from COMPANY where AGENT_CODE = @AgentCode) ";

                SQLcmd.CommandText = strSQL;

                daUtility = new SqlDataAdapter(SQLcmd);
                daUtility.Fill(ds);

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        RN_UNITS_REGISTER = RN_UNITS_REGISTER + dr["RN"].ToString() + ",";
                    }
                    RN_UNITS_REGISTER = RN_UNITS_REGISTER.Remove(RN_UNITS_REGISTER.Length - 1);

                }
            }
            catch (Exception ex)
            {
                // Any failed read leaves all lists unsent; the finally below still closes the
                // connection.
                error = "Could not load current records for server delete::" + ex.Message;
                return;
            }
            finally
            {
                // Runs whether the reads succeed or fail, and before the service is called.
                SQLcmd.Connection.Close();
            }

            try{
                Console.WriteLine("Sending delete lists to webservice...");

            string strMSG = "";
            // A nonzero return becomes the error text; on success the service's message is
            // printed.
            int iRes = WS.HandleDeletedRecords(UN, PW,
                RN_COMPANY
                , RN_CLIENTS
                , RN_PERSONS
                , RN_OFFICERS
                , RN_SHARECAP
                , RN_SHAREHOLDERS
                , RN_GRPCODE
                , RN_GRPCODE_DETAILS
                , RN_SEALS
                , RN_DOCUMENT
                , RN_ASC_CLASS
                , RN_ASC_CO_TYPE
                , RN_UNITS
                , RN_UNITS_REGISTER
                , out strMSG);

                if (iRes != 0)
                {
                    error = "Error sending Prime delete data to webservice ::" + iRes;
                    return;
                }


                Console.WriteLine("Webservice results: " + strMSG);
            }
            catch (Exception ex)
            {
                // Exceptions from the call become the error text, which Main prints before moving
                // to the next account.
                error = "Could not delete Prime data via webservice ::" + ex.Message;
                return;
            }
            
        }

    }
}
