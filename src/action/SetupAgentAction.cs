/*
 * Holds the HTTP actions for PC agent setup and the PC list. SetupAgent copies a client folder
 * into a "client" subfolder of a destination, but only if that destination lies under a non-hidden
 * Windows share. ImportPCList moves an upload to pcdata\tmplist.csv. CheckPCList then moves that
 * file to tmp2list.csv and validates it with PCList, reporting the result through the content type
 * and error headers. ClearPCList deletes the PC device data files and clears the stored list.
 * Import has to come before Check, and the NewPCList view tag reads the tmp2list.csv that Check
 * leaves behind.
 */
namespace jp.co.belnoria.impl.action {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Net;
    using System.Security.Principal;
    using System.Management;
    using System.IO;
    using jp.co.belnoria.appserver.resource.jxa;
    using jp.co.belnoria.ws;
    using jp.co.belnoria.ws.controller;
    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.ios.device.policy;
    using jp.co.belnoria.ios.app;
    using jp.co.belnoria.ios.app.policy;
    using jp.co.belnoria.impl.app;
    using jp.co.belnoria.impl.app.@base;
    using jp.co.belnoria.util;

    [ModuleAttribute(Name="SetupAgent")]
    public class SetupAgentAction : HttpAction
    {
        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            var src = request.GetParameter("src");
            var dst = request.GetParameter("dst");

            // dst is required; src is optional and falls back to the bundled client folder.
            if(string.IsNullOrEmpty(dst))
            {
                response.ContentType = "application/x-setup-null-error";
                return;
            }

        	var isshared = false;
			// Lists the machine's shares through WMI Win32_Share; names ending in "$" are hidden
			// shares and are not accepted.
			using (var searcher = new ManagementObjectSearcher("SELECT * FROM win32_share"))
			{
				// Share paths are lowercased before IsUnderDirectory compares each one with dst.
				var list = searcher.Get()
					.Cast<ManagementObject>()
					.Select(x => new { 
						Name = x["Name"].ToString(),
						Path = x["Path"].ToString().ToLower()
					});

				foreach (var share in list.Where(n => !n.Name.EndsWith("$")))
				{
					// One matching share is enough.
					if (NetworkConfList.IsUnderDirectory(share.Path, dst))
					{
						isshared = true;
						break;
					}
				}
			}

			if(!isshared)
			{
				response.ContentType = "application/x-setup-notshared-error";
				return;
			}

			try
			{
				if(!string.IsNullOrEmpty(dst))
				{
					// The copy goes into dst\client, not into dst itself.
					dst = Path.Combine(dst , "client");

					if(string.IsNullOrEmpty(src))
					{
						// With no src, the client folder bundled under pcdata in the program
						// directory is copied.
						Util.FileUtil.CopyDirectory(Path.Combine(Util.Application.GetProgramDirectory(),"pcdata", "client"), dst);
					}
					else
					{
						src = Path.Combine(src,"client");
						// A src without a client subfolder also falls back to the bundled copy.
						if(!Directory.Exists(src))
						{
							Util.FileUtil.CopyDirectory(Path.Combine(Util.Application.GetProgramDirectory(),"pcdata", "client"), dst);
						}
						else
						{
							// The destination is created before copying only on this branch.
							Directory.CreateDirectory(dst);
							Util.FileUtil.CopyDirectory(src, dst);
						}
					}
				}

				// Success is reported only through the content type; the body stays empty.
				response.ContentType = "application/x-setup-success";
			}
			catch {
				// Any exception during copying becomes the io-error content type, with no details
				// sent.
				response.ContentType = "application/x-setup-io-error";
			}
        }

        #endregion
    }
    [ModuleAttribute(Name="ImportPCList")]
    public class ImportPCList : HttpAction 
    {
        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            // When no uploaded file exists, the action does nothing and sets no content type.
            if(!string.IsNullOrEmpty(request.File) && File.Exists(request.File))
            {
                var tmpfile = Path.Combine(Util.Application.GetProgramDirectory(),"pcdata", "tmplist.csv");
                if(File.Exists(request.File))
                {
                    // A pending tmplist.csv from an earlier upload is replaced.
                    if(File.Exists(tmpfile))
                    {
                        File.Delete(tmpfile);
                    }

                    // The upload is moved rather than copied, so the request's file is consumed.
                    File.Move(request.File, tmpfile);
                }
            }
        }

        #endregion
    }

    [ModuleAttribute(Name="CheckPCList")]
    public class CheckPCList : HttpAction 
    {
        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            var tmpfile = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "tmplist.csv");

			// Without a configured client directory, any pending upload is discarded before the
			// error is returned.
			if(string.IsNullOrEmpty(WinDevice.GetClientDirectory()))
			{
                if (File.Exists(tmpfile))
                {
                    File.Delete(tmpfile);
                }
				response.ContentType = "application/x-pclist-import-error-noclient";
				return ;
			}
    
            if(File.Exists(tmpfile))
            {

                var lastfile = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "tmp2list.csv");
                if(File.Exists(lastfile))
                {
                    File.Delete(lastfile);
                }

                // The file is moved before validation, so tmp2list.csv stays even after a failed
                // check, and a second check without a new upload answers import-none.
                File.Move(tmpfile, lastfile);

                var list = new PCList();
                // On success the answer is the ok content type with no body.
                if(list.Init(lastfile))
                {
                    response.ContentType = "application/x-pclist-import-ok";
                    return ;
                }

				// Row, column and serial headers are added for every failed validation, whatever
				// the error kind.
				response.Headers.Add("ErrorRow",list.Row.ToString());
				response.Headers.Add("ErrorColumn", list.Column.ToString());
				response.Headers.Add("ErrorSerial", list.ErrorSerial);

                // Each PCImportError value maps to its own content type; any other value gets the
                // generic import-error type.
                switch(list.ImportError)
                {
                    case PCImportError.NoHeader:
                        response.ContentType = "application/x-pclist-import-error-noheader";
						break;
                    case PCImportError.DuplicateHeader:
                        response.ContentType = "application/x-pclist-import-error-duplicateheader";
						break;
                    case PCImportError.Count:
                        response.ContentType = "application/x-pclist-import-error-count";
						break;
                    case PCImportError.DuplicateKey:
                        response.ContentType = "application/x-pclist-import-error-duplicatekey";
						break;
                    case PCImportError.InvalidFormat:
                        response.ContentType = "application/x-pclist-import-error-invalid";
						break;
                    case PCImportError.Constraint:
                        response.ContentType = "application/x-pclist-import-error-constraint";
						break;
                    case PCImportError.TooMany:
                        response.ContentType = "application/x-pclist-import-error-toomany";
						break;
                    default:
                        response.ContentType = "application/x-pclist-import-error";
                        break;
                }
				
				// Error details, when PCList has any, are sent as the UTF-8 body.
				if(!string.IsNullOrEmpty(list.ErrorData))
				{
					response.ContentEncoding = System.Text.Encoding.UTF8;
					using(var writer = new System.IO.MemoryStream())
					{
						var buff = System.Text.Encoding.UTF8.GetBytes(list.ErrorData);
						writer.Write(buff, 0, buff.Length);

						writer.Position = 0;
						writer.CopyTo(response.OutputStream);

						writer.Close();
					}


				}
            }
            else
            {
                response.ContentType = "application/x-pclist-import-none";
            }
        }

        #endregion
    }

    [ModuleAttribute(Name="ClearPCList")]
    public class ClearPCList : HttpAction 
    {
        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            var factory = DeviceManagerFactory.newFactory("PCDevice");
            var dmanager = factory.newManager();

            // UpdateAll has to come first, because DeleteAll walks the device dictionary that only
            // UpdateAll creates.
            dmanager.UpdateAll(false);
            // true also deletes the device files and common.xml from disk.
            dmanager.DeleteAll(true);

            PCList.Clear();
        }

        #endregion
    }

}
