/*
 * Draws a caller-supplied set of colored lines into the views of one document through Revit's
 * DirectContext3D service. Each RenderScene call rebuilds the buffer storage from scratch.
 * CreateBufferStorageForElement takes the lines from PrepareProfile and tessellates each one into
 * points, adding up the vertex and segment counts. ProcessEdges then fills the vertex and index
 * buffers from those counts. RenderScene flushes the result as a line list in every display style
 * except Shading. Subclasses choose what is drawn by overriding PrepareProfile, because the base
 * version returns no lines.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.DirectContext
{
	public class DrawingServer : IDirectContext3DServer, IExternalServer
	{
		/// <summary>
		/// Generated once in the constructor, so GetServerId returns the same id for the life of
		/// the object; the host adds this id to the service's active list.
		/// </summary>
		private readonly Guid guid;

		/// <summary>
		/// Replaced on every RenderScene call and read right after it, so no geometry is carried
		/// over between frames.
		/// </summary>
		private RenderingPassBufferStorage edgeBufferStorage;

		public Document Document { get; set; }

		public DrawingServer(Document doc)
		{
			guid = Guid.NewGuid();
			this.Document = doc;
		}

		public Guid GetServerId()
		{
			return guid;
		}

		public string GetVendorId()
		{
			return "STSO";
		}

		public ExternalServiceId GetServiceId()
		{
			return ExternalServices.BuiltInExternalServices.DirectContext3DService;
		}

		public virtual string GetName()
		{
			return "";
		}

		public virtual string GetDescription()
		{
			return "";
		}

		public string GetApplicationId()
		{
			return "";
		}

		public string GetSourceId()
		{
			return "";
		}

		public bool UsesHandles()
		{
			return false;
		}

		/// <summary>
		/// Revit asks this for each view; comparing documents keeps the drawing to views of the
		/// document given to the constructor.
		/// </summary>
		public virtual bool CanExecute(View view)
		{
			Document document = view.Document;
			return document.Equals(this.Document);
		}

		public virtual Outline GetBoundingBox(View view)
		{
			return null;
		}

		public bool UseInTransparentPass(View view)
		{
			return true;
		}

		public virtual void RenderScene(View view, DisplayStyle displayStyle)
		{
			try
			{
				this.CreateBufferStorageForElement(displayStyle, view);
				// A PrimitiveCount of zero means there is nothing to draw, and when PrepareProfile
				// returned no lines ProcessEdges never created the buffers.
				if (displayStyle != DisplayStyle.Shading && this.edgeBufferStorage.PrimitiveCount > 0)
				{
					DrawContext.FlushBuffer(this.edgeBufferStorage.VertexBuffer, this.edgeBufferStorage.VertexBufferCount, this.edgeBufferStorage.IndexBuffer, this.edgeBufferStorage.IndexBufferCount, this.edgeBufferStorage.VertexFormat, this.edgeBufferStorage.EffectInstance, PrimitiveType.LineList, 0, this.edgeBufferStorage.PrimitiveCount);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Override point for subclasses; this empty list leads RenderScene to flush nothing.
		/// </summary>
		public virtual List<RenderableLine> PrepareProfile()
		{
			return new List<RenderableLine>();
		}

		public virtual void CreateBufferStorageForElement(DisplayStyle displayStyle, View view)
		{
			this.edgeBufferStorage = new RenderingPassBufferStorage(displayStyle);
			List<RenderableLine> list = this.PrepareProfile();
			foreach (RenderableLine item in list)
			{
				// A tessellated curve of n points adds n vertices and n-1 segments; for example, 5
				// points add 5 vertices and 4 line primitives.
				IList<XYZ> list2 = item.Line.Tessellate();
				this.edgeBufferStorage.VertexBufferCount += list2.Count;
				this.edgeBufferStorage.PrimitiveCount += list2.Count - 1;
				this.edgeBufferStorage.Edges.Add(new EdgeInfo(list2, item.Color));
			}
			this.ProcessEdges(this.edgeBufferStorage);
		}

		private void ProcessEdges(RenderingPassBufferStorage bufferStorage)
		{
			List<EdgeInfo> edges = bufferStorage.Edges;
			if (edges.Count == 0)
			{
				return;
			}
			bufferStorage.FormatBits = VertexFormatBits.PositionColored;
			// The buffer size is given in floats: floats per PositionColored vertex times the
			// total vertex count summed above.
			int num = VertexPositionColored.GetSizeInFloats() * bufferStorage.VertexBufferCount;
			// Holds the first vertex index of each edge as a running sum of point counts; edges of
			// 3 and 4 points give [0, 3, 7].
			List<int> list = new List<int>();
			list.Add(0);
			bufferStorage.VertexBuffer = new VertexBuffer(num);
			bufferStorage.VertexBuffer.Map(num);
			VertexStreamPositionColored vertexStreamPositionColored = bufferStorage.VertexBuffer.GetVertexStreamPositionColored();
			foreach (EdgeInfo item in edges)
			{
				foreach (XYZ edgeXYZ in item.EdgeXYZs)
				{
					// Edges without a color are written with a ColorWithTransparency built from
					// zeros.
					ColorWithTransparency color = ((item.ColorWithTransparency == null) ? new ColorWithTransparency(0u, 0u, 0u, 0u) : item.ColorWithTransparency);
					vertexStreamPositionColored.AddVertex(new VertexPositionColored(edgeXYZ, color));
				}
				list.Add(list.Last() + item.EdgeXYZs.Count);
			}
			bufferStorage.VertexBuffer.Unmap();
			int num2 = 0;
			// Each line primitive takes IndexLine.GetSizeInShortInts shorts, so the index buffer
			// size scales with PrimitiveCount.
			bufferStorage.IndexBufferCount = bufferStorage.PrimitiveCount * IndexLine.GetSizeInShortInts();
			int num3 = bufferStorage.IndexBufferCount;
			bufferStorage.IndexBuffer = new IndexBuffer(num3);
			bufferStorage.IndexBuffer.Map(num3);
			IndexStreamLine indexStreamLine = bufferStorage.IndexBuffer.GetIndexStreamLine();
			foreach (EdgeInfo item2 in edges)
			{
				int num4 = list[num2];
				// Each segment joins consecutive vertices within one edge, offset by the edge's
				// start; with starts [0, 3, 7], a 4-point second edge yields (3,4), (4,5) and
				// (5,6), and no segment joins separate edges.
				for (int i = 1; i < item2.EdgeXYZs.Count; i++)
				{
					indexStreamLine.AddLine(new IndexLine(num4 + i - 1, num4 + i));
				}
				num2++;
			}
			bufferStorage.IndexBuffer.Unmap();
			// The format and effect are built from the same PositionColored bits used to write the
			// vertices, so the flush reads the buffer the way it was filled.
			bufferStorage.VertexFormat = new VertexFormat(bufferStorage.FormatBits);
			bufferStorage.EffectInstance = new EffectInstance(bufferStorage.FormatBits);
		}
	}
}
