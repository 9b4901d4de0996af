/*
 * Unauthenticated endpoint that tells a PC whether its serial can use a license, without consuming
 * one. It answers with a single digit: "2" when the license check fails on expiry, "1" when the
 * device is already registered or the device count check passes, and "3" otherwise. The static
 * lock serialises these checks only within this class.
 */
namespace jp.co.belnoria.impl.win.action
{
    using System;
    using System.Threading;
    using System.Net;
    using System.Security.Principal;
    using System.IO;
    using System.Collections.Generic;
	using System.Text;

	using jp.co.belnoria.ws;
    using jp.co.belnoria.ws.controller;
    using jp.co.belnoria.ios.check;
    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.ios.device.authority;
    using jp.co.belnoria.ios.device.@event;
    using jp.co.belnoria.ios.device.information;
    using jp.co.belnoria.ios.diagnostic;
    using jp.co.belnoria.ios.app;
    using jp.co.belnoria.ios.profile;
    using jp.co.belnoria.license;
    using jp.co.belnoria.exception;
    using jp.co.belnoria.impl.ios.device;
    using jp.co.belnoria.impl.ios.license;

    [ModuleAttribute(Name="LisenceCheck", requireAuth=false)]
    public class LisenceCheckAction : HttpAction
    {
		static ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            var serial = request.GetParameter("SerialNumber");
            var answer = "0";

			try
			{
				locker.EnterWriteLock();

				var reader = new LicenseReader();
				reader.Initialize();
				// The license key is "W_" plus the serial, the same form LisenceConsume registers.
				var uuid = "W_" + serial;

				// Expiry is checked first, so even a registered device gets "2" once the license
				// has lapsed.
				if(!reader.CheckExpire())
				{
					answer = "2";
				}
				else if(reader.IsRegistered(uuid))
				{
					answer = "1";
				}
				else if(reader.CheckNumberOfDevices())
				{
					answer = "1";
				}
				else
				{
					answer = "3";
				}
			}
			finally
			{
				locker.ExitWriteLock();
			}

            using(var writer = new MemoryStream())
            {
                var buff = Encoding.UTF8.GetBytes(answer);
                writer.Write(buff, 0, buff.Length);

                writer.Position = 0;
                // Every answer is one ASCII digit, so the declared length is 1 byte.
                response.ContentLength64 = buff.Length;
                writer.CopyTo(response.OutputStream);

                writer.Close();
            }
        }

		#endregion
    }
}
