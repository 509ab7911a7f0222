/*
 * Builds the part directly, without a web server, and checks its design-time HTML, the order of
 * its tool panes, moving a folder's files and the trimmed file list.
 */
using System.IO;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace File_Control_Web_Part.Tests
{
/// <summary>
/// The part's public calls, in-process, as SharePoint's editor and the page's other code make them.
/// </summary>
public class PartTests
{
	[Fact]
	public void DesignTimeHtmlSaysWhichPropertyIsNotSet()
	{
		FileControl_WebPart part = new FileControl_WebPart();
		part.Page = new Page { EnableEventValidation = false };
		string html = part.GetDesignTimeHtml();
		Assert.Contains("Document(s) Attached", html);
		Assert.Contains("Virtual Path Property has not been set.", html);
		Assert.Contains("Save To Path Property has not been set.", html);
		Assert.Matches("name=\"btnUpload\"[^>]*disabled", html);
	}

	[Fact]
	public void ToolPartsExpandView()
	{
		ToolPart[] parts = new FileControl_WebPart().GetToolParts();
		// The custom property pane comes first, opened at its View category, then the standard
		// pane.
		Assert.Equal(2, parts.Length);
		Assert.Equal("View", Assert.IsType<CustomPropertyToolPart>(parts[0]).ExpandedCategory);
		Assert.IsType<WebPartToolPart>(parts[1]);
	}

	[Fact]
	public void MoveAllFilesMovesThenFailsOnMissingFolder()
	{
		string from = Path.GetTempPath() + Path.GetRandomFileName() + "/";
		string to = Path.GetTempPath() + Path.GetRandomFileName();
		Directory.CreateDirectory(from);
		File.WriteAllText(from + "a.txt", "a");
		FileControl_WebPart part = new FileControl_WebPart();
		// The first move succeeds and removes the source folder, so the same call again finds no
		// folder and returns false.
		Assert.True(part.MoveAllFiles(from, to));
		Assert.Equal("a", File.ReadAllText(Path.Combine(to, "a.txt")));
		Assert.False(Directory.Exists(from));
		Assert.False(part.MoveAllFiles(from, to));
		Directory.Delete(to, true);
	}

	[Fact]
	public void GetAllFilesDropsTrailingComma()
	{
		FileControl_WebPart part = new FileControl_WebPart();
		// The list holds a comma after every path; Get_All_Files returns it without the last one.
		part.All_Files = "/srv/a.pdf,/srv/b.txt,";
		Assert.Equal("/srv/a.pdf,/srv/b.txt", part.Get_All_Files());
	}
}
}
