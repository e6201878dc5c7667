/*
 * Checks, step by step, whether a mailbox can be reached: the current domain's controller, the
 * mailbox's user object in Active Directory found by GUID, an ICMP ping and an HTTPS request to
 * the host in the domain parameter, then a connection through ESWrapper. GetDiagnostics records
 * the outcomes in a DiagnosticsInfo, and GetString turns that into localization-key lines that end
 * at the first failed check. GetDiagnosticsForExpert instead runs the HardCheck methods in a fixed
 * order and returns the first failure's EswException message, or null when all of them pass.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;

namespace eswrapper
{
    static class Diagnostics
    {
        /// <summary>
        /// When the connection GUID equals this value, GetDiagnostics skips the Active Directory
        /// mailbox search, and GetString leaves out the GUID, mailbox-found, username and SMTP
        /// lines and keeps only the host.
        /// </summary>
        public static String PF_GUID = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";

        /// <summary>
        /// All steps share one try block, so the first exception skips the rest; its message goes
        /// to errMessage and the report is still built. Flags for steps that were never reached
        /// keep the values DiagnosticsInfo was constructed with.
        /// </summary>
        public static List<string> GetDiagnostics(ConnectionParameters pars, ESWrapper mailbox)
        {
            DiagnosticsInfo info = new DiagnosticsInfo(pars);
            try
            {
                Logger.WriteLine("*Getting Diagnostics*");
                Logger.WriteLine("GUID: " + pars.guid);

                // Only validates the format: a malformed GUID throws here, before any directory or
                // network work, and the general handler records the parse error.
                System.Guid test = new Guid(pars.guid);

                Logger.WriteLine("**Looking for domain controller");

                // An unnamed Domain context targets the domain of the current security context, so
                // the controller is looked up independently of pars.domain.
                DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain);
                Domain domain = Domain.GetDomain(context);
                DomainController dc = domain.FindDomainController();

                if (dc != null)
                {
                    info.sDomainController = dc.Name;
                }
                if (pars.guid != Diagnostics.PF_GUID)
                {
                    Logger.WriteLine("**Looking for AD");
                    string adE = ESWUtils.GetDirectoryEntry("defaultNamingContext").Path.ToString();
                    Logger.WriteLine("aDE: " + adE);
                    info.bADConnected = true;
                    Logger.WriteLine("**Looking for Mailbox in AD");
                    // FindmailboxInAD either returns true or throws, so a missing mailbox ends the
                    // run with its localization key as errMessage rather than leaving the flag
                    // false.
                    info.bADMailboxFound = FindmailboxInAD(adE, pars.guid);

                    Logger.WriteLine("username: " + pars.username);
                    Logger.WriteLine("address: " + pars.smtp);
                    Logger.WriteLine("domain: " + pars.domain);
                }
                else
                    info.bADConnected = true;
                
                Logger.WriteLine("**Pinging server");

                // A false ping or port result does not stop the run, because only exceptions do,
                // so the mailbox connection is still attempted.
                info.bServerPinged = PingServer(pars.domain);

                Logger.WriteLine("**Pinging 443 port");

                info.bServerPingedWithPort = Check443Port(pars.domain);

                Logger.WriteLine("**Trying to connect to Mailbox");

                // A null connection becomes an EswException so that a localization key reaches
                // errMessage.
                if (mailbox.ConnectToMailbox(pars) == null)
                    throw new EswException("@@##RUnableToConnectToMailboxText@@");

                info.bMailboxMatched = true;
            }
            catch (EswADException ex)
            {
                info.bADConnected = false;
                info.errMessage = ex.Message;

                Logger.WriteError(ex);
            }
            catch (EswException ex)
            {
                info.errMessage = ex.Message;
                Logger.WriteError(ex);
            }
            catch (Exception ex)
            {
                info.errMessage = ex.Message;
                Logger.WriteError(ex);
            }
            return GetString(info);
        }

        /// <summary>
        /// Each HardCheck returns true or throws EswException, wrapping any other exception with
        /// its own key, so the first failure decides the result. Example: a failed ping returns the
        /// PingError key, and the port and mailbox checks never run.
        /// </summary>
        public static string GetDiagnosticsForExpert(ConnectionParameters CP, ESWrapper mailbox)
        {
            Logger.WriteLine("*Getting Diagnostics for Expert mode*");

            Logger.WriteLine("username: " + CP.username);
            Logger.WriteLine("address: " + CP.smtp);
            Logger.WriteLine("domain: " + CP.domain);

            try
            {
                HardCheckDomainName(CP.domain);
                HardCheckPingServer(CP.domain);
                HardCheck443Port(CP.domain);
                HardCheckImpersonationAndConnection(CP, mailbox);

            }
            catch (EswException ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Adds one line per check in a fixed order. A failed check adds its fail line and throws a
        /// bare Exception only to jump to the handler, so the list ends at the first failure.
        /// Example: the ping returned false, but the port and mailbox steps later succeeded.
        /// errMessage then stays null, so the list ends with the ping fail line and gets no error
        /// line.
        /// </summary>
        private static List<string> GetString(DiagnosticsInfo info)
        {
            List<string> attribs = new List<string>();
            try
            {
                attribs.Add(String.Format("@@ESDiagnostics/CurrentUserText|{0}@@", info.sCurrentUser)); //"Текущий пользователь"
                if (info.sMailboxGUID != PF_GUID)
                    attribs.Add(String.Format("@@ESDiagnostics/MailboxGUIDText|{0}@@", info.sMailboxGUID));

                if (info.bADConnected)
                    attribs.Add("@@ESDiagnostics/ADConnectionText@@@@ESDiagnostics/OkMsg@@");
                else
                {
                    attribs.Add("@@ESDiagnostics/ADConnectionText@@@@##RESDiagnostics/FailText@@");
                    throw new Exception();
                }

                if (String.IsNullOrEmpty(info.sDomainController))
                    attribs.Add("@@ESDiagnostics/DomainControllerFoundInADText@@@@##RESDiagnostics/UnavailableText@@");
                else
                    attribs.Add(String.Format("@@ESDiagnostics/DomainControllerFoundInADParamText|{0}@@", info.sDomainController));


                if (info.sMailboxGUID != PF_GUID)
                {
                    if (info.bADMailboxFound)
                        attribs.Add("@@ESDiagnostics/MailboxFoundInADText@@@@ESDiagnostics/YesMsg@@");
                    else
                    {
                        attribs.Add("@@ESDiagnostics/MailboxFoundInADText@@@@##RESDiagnostics/NoMsg@@");
                        throw new Exception();
                    }
                    attribs.Add(String.Format("@@ESDiagnostics/HostText|{0}@@", info.sHost));
                    attribs.Add(String.Format("@@ESDiagnostics/MailboxUsernameText|{0}@@", info.sMbUsername));
                    attribs.Add(String.Format("@@ESDiagnostics/MailboxSMTPText|{0}@@", info.SMTP));
                }
                else
                    attribs.Add(String.Format("@@ESDiagnostics/HostText|{0}@@", info.sHost));

                if (info.bServerPinged)
                    attribs.Add("@@ESDiagnostics/PingServer@@@@ESDiagnostics/SuccessText@@");
                else
                {
                    attribs.Add("@@ESDiagnostics/PingServer@@@@##RESDiagnostics/FailText@@");
                    throw new Exception();
                }

                if (info.bServerPingedWithPort)
                    attribs.Add("@@ESDiagnostics/PortResponding@@@@ESDiagnostics/YesMsg@@");
                else
                {
                    attribs.Add("@@ESDiagnostics/PortResponding@@@@##RESDiagnostics/NoMsg@@");
                    throw new Exception();
                }

                if (info.bMailboxMatched)
                    attribs.Add("@@ESDiagnostics/MailboxFoundInES@@@@ESDiagnostics/YesMsg@@");
                else
                {
                    attribs.Add("@@ESDiagnostics/MailboxFoundInES@@@@##RESDiagnostics/NoMsg@@");
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Messages already beginning with "@" are localization keys and are appended as
                // is; others go in as a parameter. A null errMessage adds no error line.
                if (info.errMessage == null)
                    return attribs;
                if (!info.errMessage.StartsWith("@"))
                {
                    attribs.Add(String.Format("@@##RESDiagnostics/ErrorMessageParamText|{0}@@", GetErrorMessage(info.errMessage)));// "Обнаружены ошибки: %error"
                }
                else
                {
                    attribs.Add("@@##RESDiagnostics/ErrorMessageText@@" + GetErrorMessage(info.errMessage));
                }

            }
            return attribs;
        }

        /// <summary>
        /// Shortens raw exception text for display. A message that mentions System.Web.Services is
        /// cut from its first colon, which is kept, up to where "at Microsoft" begins; if either
        /// marker is missing or they are out of order, the whole message is returned. Example:
        /// "System.Web.Services.X: Bad request at Microsoft.Y" gives ": Bad request ". The tests
        /// run in order, so a web-services message containing 401 still takes the first branch.
        /// </summary>
        private static String GetErrorMessage(String errMsg)
        {
            if (errMsg.Contains("System.Web.Services"))
            {
                int start = errMsg.IndexOf(':');
                int end = errMsg.IndexOf("at Microsoft");
                if (start < 0 || end < start)
                    return errMsg;
                int lenght = end - start;
                return errMsg.Substring(start, lenght);
            }
            else if (errMsg.Contains("401"))
                return "@@ESDiagnostics/LoginError@@";
            else if (errMsg.Contains("/EWS"))
                return "@@ESDiagnostics/EWSUnavailableError@@";
            return errMsg;
        }

        /// <summary>
        /// Returns true only for a Success reply within the 10000 ms timeout. A timeout is logged
        /// as a warning, and every other status returns false without a log line. Null or empty
        /// hosts return false without any ping. Errors such as an unresolvable name come out of
        /// Send as a PingException, which the callers catch.
        /// </summary>
        public static bool PingServer(string host)
        {
            if (string.IsNullOrEmpty(host))
                return false;
            host = host.Trim();

            Ping pingSender = new Ping();
            PingReply reply = pingSender.Send(host, 10000);

            Logger.WriteLine("Pinging IP: " + host);

            if (reply.Status == IPStatus.Success)
            {
                Logger.WriteLine("Pinged Successfully");
                return true;
            }
            else if (reply.Status == IPStatus.TimedOut)
            {
                Logger.WriteLine("[WARNING] PingServer: TimeOut");
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// A 200 reply returns true. HTTP error replies arrive as a ProtocolError WebException, and
        /// their response is examined in its place. A certificate trust failure still returns true
        /// because the connection itself was made, and any other web error is rethrown. Example: a
        /// 400 reply returns true, while a 401 or 404 reply returns false.
        /// </summary>
        public static bool Check443Port(string host)
        {
            if (string.IsNullOrEmpty(host))
                return false;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://" + host);

            req.Credentials = CredentialCache.DefaultCredentials;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response is HttpWebResponse)
                    response = (HttpWebResponse)ex.Response;
                else
                {
                    if (ex.Status != WebExceptionStatus.TrustFailure)
                        throw;
                    Logger.WriteLine("Connection to 443 succeeded, server certificate is not trusted");
                    return true;
                }
            }


            /* if not OK */
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Logger.WriteLine("Connection to 443 failed: " + response.StatusDescription);
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return true;
                }
                else
                    return false;
            }

            response.Close();
            Logger.WriteLine("Connection to 443 succeeded");
            return true;
        }

        /// <summary>
        /// Searches the whole subtree under the given path for a user whose msExchMailboxGuid
        /// matches, after ESWUtils.GetADGuidString converts the GUID to the filter form shown in
        /// the pattern above. FindOne takes the first match, so the method returns true when at
        /// least one user matches and otherwise throws EswFindMailboxException; it never returns
        /// false.
        /// </summary>
        private static bool FindmailboxInAD(string DE, string mailboxGUID)
        {
            DirectorySearcher adSearch = new DirectorySearcher(DE);
            /// Pattern for filtering: 
            /// query = (&(objectClass=user)(msExchMailboxGuid=-93 17 39 -112 -22 80 -28 77 -114 -109 21 -62 -37 -111 71 -85))';
            /// 

            string filter = @"(&(objectClass=user)(msExchMailboxGuid=" + ESWUtils.GetADGuidString(mailboxGUID) + "))";

            adSearch.Filter = filter;
            adSearch.SearchScope = SearchScope.Subtree;

            // loading required info
            adSearch.PropertiesToLoad.Add("mail");
            adSearch.PropertiesToLoad.Add("displayname");
            adSearch.PropertiesToLoad.Add("samaccountname");

            SearchResult adObj;

            adObj = adSearch.FindOne();

            if (adObj == null)
                throw new EswFindMailboxException("@@##RCanNotFindMailboxInADText@@");		//"Невозможно найти ящик в Active Directory. Выберите нужный вам ящик и попытайтесь еще раз."

            return true;
        }

        /// <summary>
        /// The name "localhost", in any letter case, is replaced by this machine's host name before
        /// the lookup. The check fails when ESWUtils.GetIPListFromDomain returns fewer than two
        /// entries. An EswException is rethrown unchanged to keep its key, and any other exception,
        /// such as one from the lookup, is wrapped with the same DomainNameError key.
        /// </summary>
        private static bool HardCheckDomainName(string domain)
        {
            try
            {
                if (string.IsNullOrEmpty(domain))
                    throw new EswException("@@ESDiagnostics/DomainNameError@@"); //"Невозможно определить имя домена, введите его вручную.";

                var res = new List<string>();

                if (domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                    domain = Dns.GetHostName();

                res = ESWUtils.GetIPListFromDomain(domain);

                if (res.Count < 2)
                {
                    throw new EswException("@@ESDiagnostics/DomainNameError@@"); //"Невозможно определить имя домена, введите его вручную.";
                }
                else
                {
                    return true;
                }
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/DomainNameError@@", ex); //"Невозможно определить имя домена, введите его вручную.";
            }
        }

        /// <summary>
        /// A false result and any exception from PingServer both become an EswException with the
        /// PingError key, so an unknown name and an unreachable host give the same message.
        /// </summary>
        private static bool HardCheckPingServer(string name)
        {
            try
            {
                if (PingServer(name))
                    return true;
                else
                    throw new EswException("@@ESDiagnostics/PingError@@"); //"Имя сервера неверно - соединение невозможно.";
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/PingError@@", ex); //"Имя сервера неверно - соединение невозможно.";
            }
        }

        /// <summary>
        /// Same pattern as the ping check: a false result, or a non-Esw exception such as a
        /// WebException rethrown by Check443Port, becomes an EswException with the Ping433Error
        /// key.
        /// </summary>
        private static bool HardCheck443Port(string name)
        {
            try
            {
                if (Check443Port(name))
                    return true;
                else
                {
                    throw new EswException("@@ESDiagnostics/Ping433Error@@");//"Невозможно соедениться с сервером по порту 443.";
                }
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/Ping433Error@@", ex); //"Невозможно соедениться с сервером по порту 443.";
            }
        }
        /// <summary>
        /// Maps EWS failure text to a key: 401 means bad credentials, /EWS means the service is
        /// unreachable, and anything else falls back to UnknownError, whereas GetErrorMessage
        /// returns the raw text.
        /// </summary>
        private static String GetEwsExceptionText(Exception ex)
        {
            if (ex.Message.Contains("401"))
                return "@@ESDiagnostics/LoginError@@"; //"Имя и/или пароль неверны."
            else if (ex.Message.Contains("/EWS"))
                return "@@ESDiagnostics/EWSUnavailableError@@"; //"ЕWS временно недоступен или удален. Соедениться с сервером невозможно."
            else
                return "@@ESDiagnostics/UnknownError@@";
        }

        /// <summary>
        /// First connects with the given parameters and returns true on success. If that yields
        /// null, or throws an EswException while smtp is set, it clears CP.smtp and connects again
        /// as the login alone. Success then means the credentials work but acting for the SMTP
        /// address was refused, which gives ImpersonationError, while null gives LoginError. An
        /// EswException with smtp already null skips the retry and is mapped by
        /// GetEwsExceptionText.
        /// </summary>
        private static bool HardCheckImpersonationAndConnection(ConnectionParameters CP, ESWrapper mailbox)
        {
            try
            {
                try
                {
                    if (mailbox.ConnectToMailbox(CP) != null)
                        return true;
                }
                catch (EswException ex)
                {
                    if (CP.smtp == null)
                        throw new EswException(GetEwsExceptionText(ex), ex);
                }
                CP.smtp = null;
                if (mailbox.ConnectToMailbox(CP) != null)
                    throw new EswException("@@ESDiagnostics/ImpersonationError@@"); //"Сервер отказался идентифицировать вас в качестве:"
                else
                    throw new EswException("@@ESDiagnostics/LoginError@@"); //"Имя и/или пароль неверны.";
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Non-Esw exceptions from either attempt are mapped to a key by their message
                // text, while an EswException from the retry passes through with its own message.
                throw new EswException(GetEwsExceptionText(ex), ex);
            }
        }
    }
}
