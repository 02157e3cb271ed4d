/*
 * Registers DrawingServer instances with Revit's DirectContext3D multi-server service and removes
 * them again, keyed by document. IsRegisterServer queries the service itself: it looks for a
 * registered DrawingServer whose Document equals the given one. RegisterServer uses that check to
 * allow at most one server per document and makes the new server active. UnRegisterServer removes
 * the first matching server and refreshes the open views.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace RalveZo.Glyph.Revit.Commands.DirectContext
{
	public partial class DrawingServerHost
	{
		private readonly List<DrawingServer> serverList;

		public DrawingServerHost()
		{
			this.documentList = new HashSet<Document>();
			this.serverList = new List<DrawingServer>();
		}

		public void RegisterServer(DrawingServer drawingServer)
		{
			// A server already registered for this document stops a second one being added for it.
			if (this.IsRegisterServer(drawingServer.Document))
			{
				return;
			}
			ExternalService service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
			if (service is MultiServerService multiServerService)
			{
				// The current active ids are read first and the new id is appended, so servers
				// that are already active stay active; adding a server without activating it would
				// not make Revit call it.
				IList<Guid> activeServerIds = multiServerService.GetActiveServerIds();
				service.AddServer(drawingServer);
				this.serverList.Add(drawingServer);
				activeServerIds.Add(drawingServer.GetServerId());
				multiServerService.SetActiveServers(activeServerIds);
			}
			this.documentList.Add(drawingServer.Document);
		}

		public void UnRegisterServer(Document document)
		{
			if (!this.IsRegisterServer(document))
			{
				return;
			}
			ExternalServiceId serviceId = ExternalServices.BuiltInExternalServices.DirectContext3DService;
			if (!(ExternalServiceRegistry.GetService(serviceId) is MultiServerService multiServerService))
			{
				return;
			}
			foreach (Guid registeredServerId in multiServerService.GetRegisteredServerIds())
			{
				if (!(multiServerService.GetServer(registeredServerId) is DrawingServer drawingServer))
				{
					continue;
				}
				// Only the first matching server is removed, because of the break below.
				if (document == null || document.Equals(drawingServer.Document))
				{
					multiServerService.RemoveServer(registeredServerId);
					UIDocument uIDocument = new UIDocument(document);
					// Refreshes the open views so the removed server's graphics stop showing.
					uIDocument.UpdateAllOpenViews();
					break;
				}
			}
		}

		public bool IsRegisterServer(Document document)
		{
			try
			{
				ExternalServiceId serviceId = ExternalServices.BuiltInExternalServices.DirectContext3DService;
				if (!(ExternalServiceRegistry.GetService(serviceId) is MultiServerService multiServerService))
				{
					return false;
				}
				foreach (Guid registeredServerId in multiServerService.GetRegisteredServerIds())
				{
					if (!(multiServerService.GetServer(registeredServerId) is DrawingServer drawingServer))
					{
						continue;
					}
					// A null document never matches, so IsRegisterServer(null) returns false.
					if (document != null && document.Equals(drawingServer.Document))
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
