/*
 * Converts the generic IBrokerConnectParam into a CapitalSpeedyConnectParam, and binds the shared
 * SKCom instance. ParseSpeedyParam picks the login type from which fields are filled. An empty
 * ConnectParam_1 means a proxy login to ConnectHost. An empty ConnectHost means a DMA login to the
 * address in ConnectParam_1. Any other combination returns null, which doConnect reports as a
 * parameter error. BindSKCom takes the center, order and reply libraries from SKCom and subscribes
 * to its account event.
 */
using System;
using System.Net.Sockets;
using KWTools.NetworkSupport;
using CapitalCom;
using SKCOMLib;
using Core.BaseBroker;
using ExtLib;

namespace CapitalSpeedyBroker
{
    /// <summary>
    /// 工具
    /// </summary>
    public partial class CapitalSpeedyBroker
    {
        #region ::IBrokerConnectParam Relative::
        private CapitalSpeedyConnectParam ParseSpeedyParam(IBrokerConnectParam cParam)
        {
            var host = cParam.ConnectHost;
            var connKey = $"{cParam.ConnectID}-s";
            var idParam = cParam.ConnectID;
            var pwd = cParam.ConnectPwd;
            var param1 = cParam.ConnectParam_1;
            var param2 = cParam.ConnectParam_2;
            // connID is the part of ConnectID before the first '/' (e.g. "SELF1234/x" gives
            // "SELF1234"); a null or empty ConnectID gives "".
            var connID = string.IsNullOrEmpty(idParam) ? "" : idParam.Split('/')[0];

            CapitalSpeedyConnectParam result = new CapitalSpeedyConnectParam();

            if (string.IsNullOrEmpty(param1)) // New SpeedyProxy
            {
                // The host must parse as an address with a port; otherwise the result is null.
                if (!NetworkHelper.TryParseNetAddress(host, out var hostIP, out var hostPort))
                {
                    return null;
                }
                result.LoginType = ELoginType.Proxy;
                result.ConnKey = connKey;
                // In proxy mode SKCenter logs in with the ID before '/', while the Speedy logon
                // uses the whole ConnectID; both use ConnectPwd.
                result.SKLibLoginID = cParam.ConnectID.Split('/')[0];
                result.SKLibLoginPwd = pwd;

                result.SpeedyHost = hostIP;
                result.SpeedyPort = hostPort;
                result.SpeedyLoginID = idParam;
                result.SpeedyLoginPwd = pwd;

                return result;
            }
            else if (string.IsNullOrEmpty(host)) // To DMA
            {
                if (!NetworkHelper.TryParseNetAddress(param1, out var hostIP, out var hostPort))
                {
                    return null;
                }

                // SELF or SUB followed by four characters, such as "SELF1234".
                string regTest = @"^SELF.{4}$|^SUB.{4}$";
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regTest);
                bool isSelfAccountFormat = regex.IsMatch(connID);
                if (isSelfAccountFormat)
                {
                    // For SELF/SUB accounts, ConnectParam_2 must be exactly "id|password". A null
                    // value becomes empty, and any other number of parts returns null.
                    var p2Data = (param2 ?? "").Split('|');
                    if (p2Data.Length != 2)
                        return null;
                    result.LoginType = ELoginType.DMA_Self;
                    result.ConnKey = connKey;
                    result.SKLibLoginID = connID;
                    result.SKLibLoginPwd = pwd;
                    result.SpeedyHost = hostIP;
                    result.SpeedyPort = hostPort;
                    result.SpeedyLoginID = p2Data[0];
                    result.SpeedyLoginPwd = p2Data[1];
                }
                else
                {
                    result.LoginType = ELoginType.DMA;
                    result.ConnKey = connKey;
                    result.SKLibLoginID = connID;
                    result.SKLibLoginPwd = pwd;
                    result.SpeedyHost = hostIP;
                    result.SpeedyPort = hostPort;
                    result.SpeedyLoginID = idParam;
                    // A plain DMA login reuses the full ConnectID for Speedy, and uses a fixed
                    // password when ConnectParam_2 is empty.
                    result.SpeedyLoginPwd = string.IsNullOrEmpty(param2) ? "12345" : param2;
                }

                return result;
            }
            // Reached when both ConnectParam_1 and ConnectHost are set.
            return null;
        }
        #endregion

        private void BindSKCom()
        {
            _com = CapitalCom.SKCom.GetInstance();
            _centerLib = _com.CenterLib;
            _orderLib = _com.OrderLib;
            _replyLib = _com.ReplyLib;

            // SKCom_OnAccount is what fills _AccRecs during doConnect's account wait.
            _com.SKCom_OnAccount += SKCom_OnAccount;
        }
    }
}
