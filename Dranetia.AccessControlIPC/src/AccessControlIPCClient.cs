using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlIPC.Commands;
using Dranetia.AccessControlIPC.Interfaces;
using Newtonsoft.Json;

namespace Dranetia.AccessControlIPC
{
    /// <summary>
    /// Class used to communicate with an access control system over a TCP/IP connection
    /// </summary>
    public class AccessControlIPCClient : IACSServer, IDisposable
    {
        private string _address = String.Empty;
        private int _port = 20772;
        private bool _ssl;
        private bool _disposed = false;

        /// <summary>
        /// Constructor for an access control system IPC client object.
        /// </summary>
        /// <param name="address">IP address of the AC system to connect to. e.g. 10.61.3.196</param>
        /// <param name="port">Port number of the AC system to connect to. eg. 49152; 0 or omitted keeps the default 20772</param>
        /// <param name="enableSSL">Optional, default is false, set to true to use Secure Socket Layer connection</param>
        public AccessControlIPCClient(string address, int port = 0, bool enableSSL = false)
        {
            _address = address;
            if (port != 0)
            {
                _port = port;
            }
            
            _ssl = enableSSL;

            //allow only TLS protocols - older clients may otherwise successfully connect via SSL v3
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11
                                                                            | SecurityProtocolType.Tls12;
        }
        
        // The access control API functions are functions used for sending commands
        // to and recieving responses from an access control system.
        #region access_control_API
        /// <summary>
        /// Retrieve the access control system information.
        /// </summary>
        /// <returns>ACSSystem with system information, null if an error occurred.</returns>
        public ACSSystem GetSystem()
        {
            ACSGetSystemInfo getSystem = new ACSGetSystemInfo();
            AccessControlCommand aclCmd = new AccessControlCommand(getSystem.Type, getSystem);

            Trace.WriteLine("Sending GetSystemInfo");

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGetSystemInfoResponse.CommandName)
                {
                    ACSGetSystemInfoResponse systemResp = aclResp.Response as ACSGetSystemInfoResponse;

                    Trace.WriteLine("System Information: ");
                    if (systemResp.System != null)
                    {
                        Trace.WriteLine("   Manufacturer: " + systemResp.System.Manufacturer);
                        Trace.WriteLine("   Product Name: " + systemResp.System.ProductName);
                        Trace.WriteLine("   Description : " + systemResp.System.Description);
                    }

                    return systemResp.System;
                }
                if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    Trace.WriteLine("Error in Response to GetSystemInfo: " + genericResp.Message);
                }
                else
                {
                    Trace.WriteLine("Unexpected Response to GetSystemInfo from server");
                }
            }
            else
            {
                Trace.WriteLine("Error: Response to GetSystemInfo from server is NULL");
            }

            return null;
        }

        /// <summary>
        /// Sets the access control system status to the specified value.
        /// </summary>
        /// <param name="status">ACSSystemStatus Online/Offline to set the system to.</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool SetSystemStatus(ACSSystemStatus status)
        {
            bool success = false;
            ACSSetSystemStatus sysStatus = new ACSSetSystemStatus();
            sysStatus.Status = status;

            AccessControlCommand aclCmd = new AccessControlCommand(sysStatus.Type, sysStatus);

            Trace.WriteLine("Sending SetSystemStatus " + status.ToString());

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    if (genericResp.Success == true)
                    {
                        success = true;
                    }
                    else
                    {
                        Trace.WriteLine("Error in Response to SetSystemStatus: " + genericResp.Message);
                    }
                }
                else
                {
                    Trace.WriteLine("Unexpected response to SetSystemStatus");
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the list of ACS alarms.
        /// </summary>
        /// <returns>List of ACSAlarms, or null</returns>
        public List<ACSAlarm> GetAlarmList()
        {
            List<ACSAlarm> alarms = new List<ACSAlarm>();
            ACSGetAlarmList getAlarmList = new ACSGetAlarmList();

            int page = 1;
            int totalPages = 1;
            bool done = false;

            while (!done)
            {
                Trace.WriteLine("Sending GetAlarmList for page " + page);

                getAlarmList.Page = page;

                AccessControlCommand aclCmd = new AccessControlCommand(getAlarmList.Type, getAlarmList);
                AccessControlResponse aclResp = SendCommand(aclCmd);

                if (aclResp != null)
                {
                    if (aclResp.Type == ACSGetAlarmListResponse.CommandName)
                    {
                        ACSGetAlarmListResponse alarmListResponse = aclResp.Response as ACSGetAlarmListResponse;
                        if (alarmListResponse != null)
                        {
                            if (page == 1)
                            {
                                alarms = alarmListResponse.Alarms;
                                totalPages = alarmListResponse.Pages;
                            }
                            else
                            {
                                foreach (ACSAlarm alarm in alarmListResponse.Alarms)
                                {
                                    alarms.Add(alarm);
                                }
                            }

                            if (page >= totalPages)
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            done = true;
                            Trace.WriteLine("Error alarmListResponse is null");
                        }
                    }
                    else if (aclResp.Type == ACSGenericResponse.CommandName)
                    {
                        ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                        done = true;
                        Trace.WriteLine("Error in Response to GetAlarmList: " + genericResp.Message);
                    }
                    else
                    {
                        done = true;
                        Trace.WriteLine("Unexpected Response to GetAlarmList from server");
                    }
                    page++;
                }
                else
                {
                    done = true;
                    Trace.WriteLine("Response to GetAlarmList is null");
                }
            }

            return alarms;
        }

        /// <summary>
        /// Retrieves a specific ACS alarm.
        /// </summary>
        /// <param name="Id">AcsAlarm id of the ACS alarm to retrieve</param>
        /// <returns>ACSAlarm, or null</returns>
        public ACSAlarm GetAlarm(string Id)
        {
            ACSAlarm alarm = null;
            ACSGetAlarm getAlarm = new ACSGetAlarm();

            getAlarm.Id = Id;
            AccessControlCommand aclCmd = new AccessControlCommand(getAlarm.Type, getAlarm);

            Trace.WriteLine("Sending GetAlarm " + getAlarm.Id);

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGetAlarmResponse.CommandName)
                {
                    alarm = (aclResp.Response as ACSGetAlarmResponse).Alarm;
                    Trace.WriteLine("Received alarm " + alarm.Id + " Name " + alarm.Name);
                }
                else if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    Trace.WriteLine("Error in Response to GetAlarm: " + genericResp.Message);
                }
                else
                {
                    Trace.WriteLine("Unexpected Response to GetAlarm from server");
                }
            }
            else
            {
                Trace.WriteLine("Error: Response to GetAlarm from server is NULL");
            }

            return alarm;
        }

        /// <summary>
        /// Acknowledg an alarm within the ACS system.
        /// </summary>
        /// <param name="alarmId">AcsAlarm id of the ACS alarm to retrieve</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool AckAlarm(string alarmId)
        {
            bool success = false;
            ACSAckAlarm ackAlarm = new ACSAckAlarm();
            ackAlarm.Id = alarmId;

            AccessControlCommand aclCmd = new AccessControlCommand(ackAlarm.Type, ackAlarm);

            Trace.WriteLine("Sending AckAlarm " + ackAlarm.Id);

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    if (genericResp.Success == true)
                    {
                        success = true;
                    }
                    else
                    {
                        Trace.WriteLine("Error in Response to AckAlarm: " + genericResp.Message);
                    }
                }
                else
                {
                    Trace.WriteLine("Unexpected response to AckAlarm");
                }
            }

            return success;
        }

        /// <summary>
        /// Set the state of an ACS alarm.
        /// </summary>
        /// <param name="alarmId">AcsAlarm id of the ACS alarm to set</param>
        /// <param name="state">ACSAlarmState type to set the alarm to</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool SetAlarmState(string alarmId, ACSAlarmState state)
        {
            bool success = false;
            ACSSetAlarmState setAlarmState = new ACSSetAlarmState();
            setAlarmState.Id = alarmId;
            setAlarmState.State = state;

            AccessControlCommand aclCmd = new AccessControlCommand(setAlarmState.Type, setAlarmState);

            Trace.WriteLine("Sending SetState " + setAlarmState.Id);

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    if (genericResp.Success == true)
                    {
                        success = true;
                    }
                    else
                    {
                        Trace.WriteLine("Error in Response to SetState: " + genericResp.Message);
                    }
                }
                else
                {
                    Trace.WriteLine("Unexpected response to SetState");
                }
            }

            return success;
        }


        /// <summary>
        /// Gets a list of the users defined in the ACS database.
        /// </summary>
        /// <returns>List of ACSUsers, or null</returns>
        public List<ACSUser> GetUserList()
        {
            List<ACSUser> users = new List<ACSUser>();
            ACSGetUserList getUserList = new ACSGetUserList();

            int page = 1;
            int totalPages = 1;
            bool done = false;

            while (!done)
            {
                Trace.WriteLine("Sending GetUserList for page " + page);

                getUserList.Page = page;

                AccessControlCommand aclCmd = new AccessControlCommand(getUserList.Type, getUserList);
                AccessControlResponse aclResp = SendCommand(aclCmd);

                if (aclResp != null)
                {
                    if (aclResp.Type == ACSGetUserListResponse.CommandName)
                    {
                        ACSGetUserListResponse userListResponse = aclResp.Response as ACSGetUserListResponse;
                        if (userListResponse != null)
                        {
                            if (page == 1)
                            {
                                users = userListResponse.Users;
                                totalPages = userListResponse.Pages;
                            }
                            else
                            {
                                foreach (ACSUser user in userListResponse.Users)
                                {
                                    users.Add(user);
                                }
                            }

                            if (page >= totalPages)
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            done = true;
                            Trace.WriteLine("Error userListResponse is null");
                        }
                    }
                    else if (aclResp.Type == ACSGenericResponse.CommandName)
                    {
                        ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                        done = true;
                        Trace.WriteLine("Error in Response to GetUserList: " + genericResp.Message);
                    }
                    else
                    {
                        done = true;
                        Trace.WriteLine("Unexpected Response to GetUserList from server");
                    }
                    page++;
                }
                else
                {
                    done = true;
                    Trace.WriteLine("Response to GetUserList is null");
                }
            }

            return users;
        }

        /// <summary>
        /// Retrieves a specific ACS user.
        /// </summary>
        /// <param name="Id">ACSUser id of the user user</param>
        /// <returns>User, or null</returns>
        public ACSUser GetUser(string Id)
        {
            ACSUser user = null;
            ACSGetUser getUser = new ACSGetUser();

            getUser.Id = Id;
            AccessControlCommand aclCmd = new AccessControlCommand(getUser.Type, getUser);

            Trace.WriteLine("Sending GetUser " + getUser.Id);

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGetUserResponse.CommandName)
                {
                    user = (aclResp.Response as ACSGetUserResponse).User;
                    Trace.WriteLine("Received user " + user.Id + " Name " + user.Name);
                }
                else if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    Trace.WriteLine("Error in Response to GetUser: " + genericResp.Message);
                }
                else
                {
                    Trace.WriteLine("Unexpected response to GetUser " + getUser.Id);
                }
            }
            else
            {
                Trace.WriteLine("Error: Response from server is NULL");
            }

            return user;
        }

        /// <summary>
        /// Retrieves a user image.
        /// </summary>
        /// <param name="userId">ACSUser id of the user</param>
        /// <returns>Byte array containing the image, or null</returns>
        public byte[] GetUserImage(string userId)
        {
            byte[] image = null;
            ACSGetUserImage getImage = new ACSGetUserImage();
            getImage.Id = userId;

            AccessControlCommand aclCmd = new AccessControlCommand(getImage.Type, getImage);

            Trace.WriteLine("Sending GetUserImage " + getImage.Id);

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGetUserImageResponse.CommandName)
                {
                    image = (aclResp.Response as ACSGetUserImageResponse).UserImage;
                    Trace.WriteLine("Received User Image");
                }
                else if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    Trace.WriteLine("Error in Response to GetUserImage: " + genericResp.Message);
                }
                else
                {
                    Trace.WriteLine("Unexpected response to GetUserImage");
                }
            }

            return image;
        }

        /// <summary>
        /// Returns the list of ACS icons.
        /// </summary>
        /// <returns>List of ACSIcons, or null</returns>
        public List<ACSIcon> GetIconList()
        {
            List<ACSIcon> icons = new List<ACSIcon>();
            ACSGetIconList getIconList = new ACSGetIconList();

            int page = 1;
            int totalPages = 1;
            bool done = false;

            while (!done)
            {
                Trace.WriteLine("Sending GetIconList for page " + page);

                getIconList.Page = page;

                AccessControlCommand aclCmd = new AccessControlCommand(getIconList.Type, getIconList);
                AccessControlResponse aclResp = SendCommand(aclCmd);

                if (aclResp != null)
                {
                    if (aclResp.Type == ACSGetIconListResponse.CommandName)
                    {
                        ACSGetIconListResponse iconListResponse = aclResp.Response as ACSGetIconListResponse;
                        if (iconListResponse != null)
                        {
                            if (page == 1)
                            {
                                icons = iconListResponse.Icons;
                                totalPages = iconListResponse.Pages;
                            }
                            else
                            {
                                foreach (ACSIcon icon in iconListResponse.Icons)
                                {
                                    icons.Add(icon);
                                }
                            }

                            if (page >= totalPages)
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            done = true;
                            Trace.WriteLine("Error iconListResponse is null");
                        }
                    }
                    else if (aclResp.Type == ACSGenericResponse.CommandName)
                    {
                        ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                        done = true;
                        Trace.WriteLine("Error in Response to GetIconList: " + genericResp.Message);
                    }
                    else
                    {
                        done = true;
                        Trace.WriteLine("Unexpected Response to GetIconList from server");
                    }
                    page++;
                }
                else
                {
                    done = true;
                    Trace.WriteLine("Response to GetIconList is null");
                }
            }

            return icons;
        }

        /// <summary>
        /// Retrieves a specific ACS icon.
        /// </summary>
        /// <param name="Id">ACSIcon id of the ACS icon to retrieve</param>
        /// <returns>ACSIcon, or null</returns>
        public ACSIcon GetIcon(string Id)
        {
            ACSIcon icon = null;
            ACSGetIcon getIcon = new ACSGetIcon();

            getIcon.Id = Id;
            AccessControlCommand aclCmd = new AccessControlCommand(getIcon.Type, getIcon);

            Trace.WriteLine("Sending GetIcon " + getIcon.Id);

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGetIconResponse.CommandName)
                {
                    icon = (aclResp.Response as ACSGetIconResponse).Icon;
                    Trace.WriteLine("Received icon " + icon.Id);
                }
                else if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    Trace.WriteLine("Error in Response to GetIcon: " + genericResp.Message);
                }
                else
                {
                    Trace.WriteLine("Unexpected response to GetIcon " + getIcon.Id);
                }
            }
            else
            {
                Trace.WriteLine("Error: Response from server is NULL");
            }

            return icon;
        }

        /// <summary>
        /// Returns the list of ACS access points.
        /// </summary>
        /// <returns>List of ACSAccessPoint, or null</returns>
        public List<ACSAccessPoint> GetAccessPointList()
        {
            List<ACSAccessPoint> accessPoints = new List<ACSAccessPoint>();
            ACSGetAccessPointList getAccessPointList = new ACSGetAccessPointList();

            int page = 1;
            int totalPages = 1;
            bool done = false;

            while (!done)
            {
                Trace.WriteLine("Sending GetAccessPointList for page " + page);

                getAccessPointList.Page = page;

                AccessControlCommand aclCmd = new AccessControlCommand(getAccessPointList.Type, getAccessPointList);
                AccessControlResponse aclResp = SendCommand(aclCmd);

                if (aclResp != null)
                {
                    if (aclResp.Type == ACSGetAccessPointListResponse.CommandName)
                    {
                        ACSGetAccessPointListResponse accessPointListResponse = aclResp.Response as ACSGetAccessPointListResponse;
                        if (accessPointListResponse != null)
                        {
                            if (page == 1)
                            {
                                accessPoints = accessPointListResponse.AccessPoints;
                                totalPages = accessPointListResponse.Pages;
                            }
                            else
                            {
                                foreach (ACSAccessPoint access in accessPointListResponse.AccessPoints)
                                {
                                    accessPoints.Add(access);
                                }
                            }

                            if (page >= totalPages)
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            done = true;
                            Trace.WriteLine("Error accessPointListResponse is null");
                        }
                    }
                    else if (aclResp.Type == ACSGenericResponse.CommandName)
                    {
                        ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                        done = true;
                        Trace.WriteLine("Error in Response to GetAccessPointList: " + genericResp.Message);
                    }
                    else
                    {
                        done = true;
                        Trace.WriteLine("Unexpected Response to GetAccessPointList from server");
                    }
                    page++;
                }
                else
                {
                    done = true;
                    Trace.WriteLine("Response to GetAccessPointList is null");
                }
            }

            return accessPoints;
        }

        /// <summary>
        /// Sets the access point state of the ACS client.
        /// </summary>
        /// <param name="condition">ACSAccessPoint condition to set the access point to.</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool SetAccessPointState(ACSAccessPoint condition)
        {
            bool success = false;
            ACSSetAccessPointCondition apCondition = new ACSSetAccessPointCondition();
            apCondition.Condition = condition;

            AccessControlCommand aclCmd = new AccessControlCommand(apCondition.Type, apCondition);

            Trace.WriteLine("Sending AccessPoint State " + condition.Status);

            AccessControlResponse aclResp = SendCommand(aclCmd);
            if (aclResp != null)
            {
                if (aclResp.Type == ACSGenericResponse.CommandName)
                {
                    ACSGenericResponse genericResp = aclResp.Response as ACSGenericResponse;
                    if (genericResp.Success == true)
                    {
                        success = true;
                    }
                    else
                    {
                        Trace.WriteLine("Error in Response to AccessPoint State: " + genericResp.Message);
                    }
                }
                else
                {
                    Trace.WriteLine("Unexpected response to AccessPoint State");
                }
            }

            return success;
        }

        #endregion access_control_API

        #region network_infrastructure

        /// <summary>
        /// Send a command to the access control IPC server
        /// </summary>
        /// <param name="command">AccessControlCommand to send</param>
        /// <returns>AccessControlResponse, or null if an error occurs</returns>
        public AccessControlResponse SendCommand(AccessControlCommand command)
        {
            try
            {
                string cmdString = JsonConvert.SerializeObject(command);

                // I use a max size buffer rather than the size of the string to be sure I have enough space for following
                // string manipulations.
                Byte[] cmdBuffer = new Byte[256 * 1024];
                if (cmdString != "")
                {
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(cmdString), 0, cmdBuffer, 0, cmdString.Length);
                }
                else
                {
                    Trace.WriteLine("Command type not understood or incomplete, not sending");
                    return null;
                }

                // connect to the access control server
                using (TcpClient tcpClient = new TcpClient(_address, _port))
                {
                    NetworkStream ns = tcpClient.GetStream();
                    ns.ReadTimeout = 10000;
                    if (_ssl)
                    {
                        SslStream sslStream = new SslStream(ns, false, CertificateValidationCallBack, null);
                        sslStream.ReadTimeout = 10000;
                        
                        try
                        {
                            sslStream.AuthenticateAsClient(_address);
                        }
                        catch (AuthenticationException ex)
                        {
                            Trace.WriteLine("Authentication Exception: " + ex.Message);
                            if (ex.InnerException != null)
                            {
                                Trace.WriteLine("Authentication Inner exception: " + ex.InnerException.Message);
                            }

                            Trace.WriteLine("Authentication failed - closing the connection.");
                            sslStream.Close();
                            sslStream = null;
                        }
                        
                        //send data over secure connection
                        if (sslStream != null)
                        {
                            sslStream.Write(cmdBuffer, 0, cmdString.Length);
                            sslStream.Flush();
                            cmdString = ReadData(cmdBuffer, sslStream);
                        }
                    }
                    else
                    {
                        if (ns.CanWrite)
                        {
                            ns.Write(cmdBuffer, 0, cmdString.Length);
                            ns.Flush();
                        }

                        if (ns.CanRead)
                        {
                            cmdString = ReadData(cmdBuffer, ns);
                        }    
                    }

                    //close the open socket
                    tcpClient.Close();
                }

                // deserialize response
                return new AccessControlResponse(cmdString);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception in SendCommand from AccessControlIPCClient " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Handle the length calculation here since the socket buffered may be read in multiple passes. Assumption is
        /// that the JSON message will be well formed and have an opening and closing '{' & '}'.
        /// </summary>
        /// <param name="cmdBuffer">buffer to read the response into</param>
        /// <param name="stream">network stream to read</param>
        /// <returns>Command response</returns>
        private string ReadData(Byte[] cmdBuffer, Stream stream)
        {
            string response = "";
            try
            {
                if (stream.CanRead)
                {
                    int responseLength = 0;
                    bool fDone = false;
                    int openBrace = 0;
                    int closeBrace = 0;

                    while (!fDone)
                    {
                        // A reply longer than the buffer grows it rather than reading past its end.
                        if (responseLength == cmdBuffer.Length)
                        {
                            Array.Resize(ref cmdBuffer, cmdBuffer.Length * 2);
                        }
                        int length = stream.Read(cmdBuffer, responseLength, 1);
                        if (length == 0)
                        {
                            fDone = true;
                        }
                        else
                        {
                            if (cmdBuffer[responseLength] == '{')
                            {
                                openBrace++;
                            }
                            else if (cmdBuffer[responseLength] == '}')
                            {
                                closeBrace++;
                            }

                            if (openBrace == closeBrace)
                            {
                                fDone = true;
                            }
                        }

                        responseLength += length;
                    }
                    response = Encoding.ASCII.GetString(cmdBuffer, 0, responseLength);
                }

                return response;
                
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception in AccessControlIPCClient.ReadData: " + e.Message);
                return String.Empty;
            }
        }

        /// <summary>
        /// Validates the server certificate being rendered is valid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None ||
                sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
                return true;

            Trace.WriteLine("Certificate error: " + sslPolicyErrors);

            return false;
        }

        /// <summary>
        /// Call back for certificate validation. Accepts self-signed certificates, but only when they name the
        /// address connected to.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) &&
                            (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            continue;
                        }
                        if (chainStatus.Status != X509ChainStatusFlags.NoError)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            return false;
        }

        #endregion network_infrastructure

        #region Dispose_methods

        /// <summary>
        /// This Code added to correctly implement the disposable pattern.
        /// </summary>
        protected virtual void DisposeUnmanaged()
        {
        }

        protected virtual void DisposeManaged()
        {
        }               

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose() {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        private void Dispose(bool disposing) {
        
            if (_disposed)
            {
                return;
            }
            else
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    DisposeManaged();
                }

                // Call the appropriate methods to clean up unmanaged resources here
                DisposeUnmanaged();
            }

            // Note disposing has been done.
            _disposed = true;
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        /// <summary>
        /// Finalizer of AccessControlIPCClient class
        /// </summary>
        ~AccessControlIPCClient()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion Dispose_methods
    }
}
