// Stand-in for the SharePoint host, which can't be had here: only the members that the web part uses.
using System;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
	public enum Storage { None, Personal, Shared }

	[AttributeUsage(AttributeTargets.Property)]
	public class WebPartStorageAttribute : Attribute
	{
		public WebPartStorageAttribute(Storage storage) {}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class FriendlyNameAttribute : Attribute
	{
		public FriendlyNameAttribute(string name) {}
	}

	public class ToolPart : Control {}

	public class WebPartToolPart : ToolPart {}

	public class CustomPropertyToolPart : ToolPart
	{
		public string ExpandedCategory;

		public void Expand(string categoryName)
		{
			ExpandedCategory = categoryName;
		}
	}

	/// <summary>
	/// The host draws a part through RenderWebPart and asks it for its tool pane.
	/// </summary>
	public class WebPart : Control, INamingContainer
	{
		protected override void Render(HtmlTextWriter writer)
		{
			RenderWebPart(writer);
		}

		protected virtual void RenderWebPart(HtmlTextWriter output) {}

		public virtual ToolPart[] GetToolParts()
		{
			return new ToolPart[0];
		}
	}
}

namespace Microsoft.SharePoint.WebControls
{
	public interface IDesignTimeHtmlProvider
	{
		string GetDesignTimeHtml();
	}
}

namespace Microsoft.SharePoint.Utilities
{
	public class SPEncode
	{
		public static string HtmlEncode(string keyword)
		{
			return HttpUtility.HtmlEncode(keyword);
		}
	}
}
