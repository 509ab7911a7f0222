/*
 * Renders a SharePoint web part that lists the files in a configured server folder and lets users
 * upload, view and delete them. CreateChildControls builds the list box, file input, buttons, view
 * image and error label. If both path properties are set, it creates the folder when needed and
 * fills the list from disk. Upload and delete change the disk, the list box and the
 * comma-separated All_Files string together. Selecting an item enables Delete and sets the view
 * image's click handler. RenderWebPart lays the controls out in a table, and GetDesignTimeHtml
 * reuses it for design-time output.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel.Design.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

namespace File_Control_Web_Part
{
[DefaultProperty("Text"), 
	ToolboxData("<{0}:FileControl_WebPart runat=server></{0}:FileControl_WebPart>"),
	XmlRoot(Namespace="File_Control_Web_Part")]
public class FileControl_WebPart : Microsoft.SharePoint.WebPartPages.WebPart, Microsoft.SharePoint.WebControls.IDesignTimeHtmlProvider
{
	private const string defaultSaveToPath = "";
	private const string defaultVirtualPath = "";
	private string SaveToPath = "";
	private string VirtualPath = "";
	/// <summary>
	/// Comma-separated list of the full save paths uploaded or kept during this instance's
	/// lifetime. It is built only by Add_To_File_Collection and Delete_From_File_Collection, and
	/// read through Get_All_Files.
	/// </summary>
	public string All_Files = "";

	/// <summary>
	/// Location where document will be saved.
	/// </summary>
	[
	Browsable(true),
	Category("Miscellaneous"),
	DefaultValue(""),
	FriendlyName("SaveToLocation"),
	Description("Location where document will be saved."),
	WebPartStorage(Storage.Shared)
	] 
	public string SaveToLocation
	{
		get { return(SaveToPath); }
		set { SaveToPath = value; }
	}
	
	/// <summary>
	/// Virtual Path to launch document.
	/// </summary>
	[
	Browsable(true),
	Category("Miscellaneous"),
	DefaultValue(""),
	FriendlyName("VirtualPathLocation"),
	Description("Virtual Path to launch document."),
	WebPartStorage(Storage.Shared)
	] 
	public string VirtualPathLocation
	{
		get { return(VirtualPath); }
		set { VirtualPath = value; }
    }
	
	/// <summary>
	/// Toolpart control - gets the props to be displayed in the tool pane
	/// Indentify your property to display in the toolpart
	/// </summary>
    public override Microsoft.SharePoint.WebPartPages.ToolPart[] GetToolParts() 
	{
        // Returns two tool parts in display order: the custom property part first, then the
        // standard web part settings.
        Microsoft.SharePoint.WebPartPages.ToolPart[] toolparts 
            = new Microsoft.SharePoint.WebPartPages.ToolPart[2];

        Microsoft.SharePoint.WebPartPages.CustomPropertyToolPart custompart
            = new Microsoft.SharePoint.WebPartPages.CustomPropertyToolPart();
        custompart.Expand("View");
        toolparts[0] = custompart;
        toolparts[1] = new Microsoft.SharePoint.WebPartPages.WebPartToolPart();
        return toolparts;
    }

	
	#region Render Web Part
	protected override void RenderWebPart(HtmlTextWriter output)
	{
		try
		{
			// These attributes are queued and attach to the next begin tag, which is the table.
			// They must therefore come before RenderBeginTag("table").
			output.AddAttribute( HtmlTextWriterAttribute.Width, "300px");
			output.AddAttribute( HtmlTextWriterAttribute.Cellpadding, "1px");
			output.AddAttribute( HtmlTextWriterAttribute.Cellspacing, "1px");
			output.AddAttribute( HtmlTextWriterAttribute.Border, "0");
			output.AddAttribute( HtmlTextWriterAttribute.Id, "Table1");
			output.RenderBeginTag("table");
	
			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			output.RenderBeginTag(HtmlTextWriterTag.Td);
			// The style attributes attach to the div below, not to the td, because the td tag was
			// already opened.
			output.AddStyleAttribute( HtmlTextWriterStyle.FontWeight, "bold");
			output.AddStyleAttribute( HtmlTextWriterStyle.FontSize, "8pt");
			output.AddStyleAttribute( HtmlTextWriterStyle.Width, "136px");
			output.AddStyleAttribute( HtmlTextWriterStyle.Color, "#1e3c7b");
			output.AddStyleAttribute( HtmlTextWriterStyle.FontFamily, "Tahoma");
			output.AddStyleAttribute( HtmlTextWriterStyle.Height, "16px");
			output.AddStyleAttribute( HtmlTextWriterStyle.BackgroundColor, "transparent");
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			output.Write ("Document(s) Attached");
			// RenderEndTag closes in reverse order of opening: first the div, then the td, then
			// the tr.
			output.RenderEndTag();
			output.RenderEndTag();
			output.RenderEndTag();
			
			// Creates the controls before they are rendered, in case they are not built yet.
			EnsureChildControls();
			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			output.RenderBeginTag(HtmlTextWriterTag.Td);
			lstDocs.RenderControl(output);
			output.RenderEndTag();
			output.RenderEndTag();
			
			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			output.RenderBeginTag(HtmlTextWriterTag.Td);
			filePSE.RenderControl(output);
			output.RenderEndTag();
			output.RenderEndTag();
			
			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			output.RenderBeginTag(HtmlTextWriterTag.Td);
			btnDelete.RenderControl(output);
			btnUpload.RenderControl(output);
			Image_View.RenderControl(output);
			output.RenderEndTag();
			output.RenderEndTag();
			
			output.RenderBeginTag(HtmlTextWriterTag.Tr);
			output.RenderBeginTag(HtmlTextWriterTag.Td);
			lblError.RenderControl(output);
			output.RenderEndTag();
			output.RenderEndTag();
			
			output.RenderEndTag();
		}
		catch(Exception ex)
		{
			// The exception text is HTML-encoded, so a message containing markup shows as text
			// inside the page.
			output.Write(SPEncode.HtmlEncode(ex.Message.ToString()));
		}
	  
	}
	#endregion
	
	protected Label lblError;
	protected Button btnUpload;
	protected Button btnDelete;
	protected ListBox lstDocs;
	protected HtmlInputFile filePSE;
	protected Image Image_View;
	
	#region Web Controls
	protected override void CreateChildControls()
	{   
		try
		{
			// AutoPostBack makes each selection post back, so lstDocs_SelectedIndexChanged runs
			// without a separate button.
			lstDocs = new ListBox();
			lstDocs .ID = "lstDocs";
			lstDocs .Width = Unit.Parse("300px");
			lstDocs .Height = Unit.Parse("56px");
			lstDocs .BorderWidth = Unit.Parse("1px");
			lstDocs .ForeColor = System.Drawing.Color.FromName("#1E3C7B");
			lstDocs .BorderColor = System.Drawing.Color.LightSteelBlue;
			lstDocs .BorderStyle = BorderStyle.Solid;
			lstDocs .Font.Size = FontUnit.Parse("8pt");
			lstDocs .Font.Name = "Tahoma";
			lstDocs .AutoPostBack = true;
			
			Controls.Add(lstDocs);
			lstDocs.SelectedIndexChanged += new EventHandler( this.lstDocs_SelectedIndexChanged);
			
			filePSE = new HtmlInputFile();
			filePSE .ID = "filePSE";
			filePSE.Size = 32;
			Controls.Add(filePSE);
			
			btnDelete = new Button();
			btnDelete.ID = "btnDelete";
			btnDelete.Width = Unit.Parse("50px");
			btnDelete.Height = Unit.Parse("20px");
			btnDelete.BorderWidth = Unit.Parse("1px");
			btnDelete.ForeColor = System.Drawing.Color.FromName("#1E3C7B");
			btnDelete.BorderColor = System.Drawing.Color.LightSteelBlue;
			btnDelete.BorderStyle = BorderStyle.Solid;
			btnDelete.BackColor = System.Drawing.Color.Ivory;
			btnDelete.Font.Size = FontUnit.Parse("8pt");
			btnDelete.Font.Name = "Tahoma";
			btnDelete.Text = "Delete";
			// Delete starts disabled and is only enabled by EnableButtons(true) after a list item
			// is selected.
			btnDelete.Enabled = false;
			
			Controls.Add(btnDelete);
			btnDelete.Click += new EventHandler(btnDelete_Click);
			
			btnUpload = new Button();
			btnUpload.ID = "btnUpload";
			btnUpload.Width = Unit.Parse("50px");
			btnUpload.Height = Unit.Parse("20px");
			btnUpload.BorderWidth = Unit.Parse("1px");
			btnUpload.ForeColor = System.Drawing.Color.FromName("#1E3C7B");
			btnUpload.BorderColor = System.Drawing.Color.LightSteelBlue;
			btnUpload.BorderStyle = BorderStyle.Solid;
			btnUpload.BackColor = System.Drawing.Color.Ivory;
			btnUpload.Font.Size = FontUnit.Parse("8pt");
			btnUpload.Font.Name = "Tahoma";
			btnUpload.Text = "Upload";
			btnUpload.Enabled = true;
			
			Controls.Add(btnUpload);
			btnUpload.Click += new EventHandler(btnUpload_Click);
			
			Image_View = new Image();
			Image_View.ID = "Image_View";
			Image_View.ForeColor = System.Drawing.Color.FromName("#1E3C7B");
			Image_View.ImageUrl = "http://intranet.example/sites/portal/images/ViewSelectedDocument.JPG";
			Controls.Add(Image_View);

			lblError = new Label();
			lblError.ID = "lblError";
			lblError.Width = Unit.Parse("196px");
			lblError.Height = Unit.Parse("20px");
			lblError.ForeColor = System.Drawing.Color.Red;
			lblError.BorderStyle = BorderStyle.None;
			lblError.Font.Size = FontUnit.Parse("8pt");
			lblError.Font.Name = "Tahoma";
			lblError.Text = "";
			lblError.Visible = true;
			Controls.Add(lblError);
						
			// Both checks run in turn, so their messages add up. With both paths empty, the label
			// reads "Virtual Path Property has not been set.<br>Save To Path Property has not been
			// set." and every input is disabled.
			bool GoForward = true;
			if(VirtualPath.Length == 0)
			{
				lblError.Text = "Virtual Path Property has not been set.";
				lstDocs.Enabled = false;
				btnDelete.Enabled = false;
				btnUpload.Enabled = false;
				Image_View.Visible = false;
				filePSE.Disabled = true;
				GoForward = false;
			}
			
			if (SaveToPath.Length == 0)
			{
				lblError.Text = lblError.Text.ToString() + "<br>Save To Path Property has not been set.";
				lstDocs.Enabled = false;
				btnDelete.Enabled = false;
				btnUpload.Enabled = false;
				Image_View.Visible = false;
				filePSE.Disabled = true;
				GoForward = false;
			}

			if(GoForward)
			{
				// Resets the state that the checks above may have changed. ValidatePath must run
				// first, so that ShowAllFiles finds an existing folder to list.
				lblError.Text = "";
				lstDocs.Enabled = true;
				btnDelete.Enabled = false;
				btnUpload.Enabled = true;
				Image_View.Visible = true;
				filePSE.Disabled = false;
				ValidatePath(SaveToPath);
				ShowAllFiles(SaveToPath);
			}
			
		}
		catch{}
	}
	#endregion

	
				
	#region Events
	/// <summary>
	/// Gets the files from the specified upload location and
	/// copys them to the network data location.
	/// </summary>
	private void btnUpload_Click(object sender, System.EventArgs e)
	{
		try
		{
			EnsureChildControls();
			#region Get file
			// Path.GetFileName below removes any client-side folder part of the posted name, so
			// only the bare name is checked and saved.
			if(filePSE.PostedFile.FileName == "")
			{
				lblError.Text = "No file specified to upload";
				return;
			}
			string FileName = filePSE.PostedFile.FileName;
			string FileOnly = System.IO.Path.GetFileName(FileName.Trim());
			string Err = "";
			// isFileSafe takes FileOnly by ref and trims it, so the trimmed name is the one used
			// for the save path and the list item.
			if(!isFileSafe(ref FileOnly, ref Err, lstDocs))
			{
				lblError.Text = Err;
				return;
			}
			#endregion
			
			#region Check for valid path
			lblError.Text = "";
			if(!System.IO.Directory.Exists(SaveToPath))
			{
				try
				{
					System.IO.Directory.CreateDirectory(SaveToPath);
				}
				catch
				{
					lblError.Text = "Unable to save document.  Please contact admin. (Error 11248)";
					return;
				}
			}
			#endregion
			
			#region Save File
			// The list item keeps the file name as its text and the full server path as its value.
			// btnDelete_Click and All_Files both rely on that value.
			string SavePath = GetPathInSaveFolder(FileOnly);
			filePSE.PostedFile.SaveAs(SavePath);
			ListItem li = new ListItem(FileOnly, SavePath);
			lstDocs.Items.Add(li );
			// Passing false also clears the list selection, so Delete stays disabled until the
			// user selects again.
			EnableButtons(false);
			Add_To_File_Collection(SavePath);
			#endregion
			
		}
		catch(Exception ex)
		{
			lblError.Text = "Unable to save document.  Please contact admin.  (Error: " + ex.Message.ToString() + ")";
		}
	}
	
	/// <summary>
	/// Check selected item in listbox.  Launches object
	/// on click of the view image.
	/// </summary>
	private void lstDocs_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		try
		{
			EnsureChildControls();
			// The launch URL is VirtualPath plus the item text, with backslashes turned into
			// slashes. For example, "docs\" plus "a.pdf" becomes "docs/a.pdf". When nothing is
			// selected, SelectedItem is null and the empty catch ignores the error.
			string FilePath = VirtualPath + lstDocs.SelectedItem.Text.ToString();
			FilePath = FilePath.Replace("\\","/");

			EnableButtons(true);

			Image_View.Visible = true;
			// The click handler is set on the server and sent with the next render. Clicking the
			// image opens the selected document in a 500 by 500 popup window.
			Image_View.Attributes.Add("onclick", "javascript:window.open('" + FilePath + "','Document','height=500,width=500,toolbar=no,directories=no,status=no,menubar=yes,scrollbars=yes,resizable=yes,screenX=0,screenY=0,left=50,top=100')");
			Image_View.Attributes.Add("onmouseover", "this.style.cursor='hand';");
			Image_View.Attributes.Add("onmouseout", "this.style.cursor='hand';");
			
		}
		catch{}
	}
	
	/// <summary>
	/// Removes the selected item from the document listbox.
	/// Removes the file from the directory and deletes
	/// it from the file collection property.
	/// </summary>
	private void btnDelete_Click(object sender, System.EventArgs e)
	{
		try
		{
			try
			{
				try
				{
					EnsureChildControls();
					ListItem li = lstDocs.SelectedItem;
					// The item value is a full path, but GetPathInSaveFolder keeps only its file
					// name and joins it to SaveToPath, so the delete always targets the configured
					// folder. If no item is selected, li is null, and the catch below shows the
					// error.
					System.IO.File.Delete(GetPathInSaveFolder(li.Value.ToString()));
					#region Remove from file collection
					Delete_From_File_Collection(li.Value.ToString());
					#endregion
					// The list item is removed only after the disk delete and the collection
					// update succeed. If File.Delete throws, the list and All_Files stay
					// unchanged.
					lstDocs.Items.RemoveAt(lstDocs.SelectedIndex);
					lblError.Text = "";
				}
				catch(Exception ex)
				{
					lblError.Text = "Unable to remove file.  Contact admin.  (Error: " + ex.Message.ToString();
				}
			}
			finally
			{
				// Runs whether the delete succeeded or failed. It clears the selection and
				// disables Delete and the view image.
				EnableButtons(false);
			}
		}
		catch{}
		
	}
	#endregion
	
	#region Methods
	private string GetPathInSaveFolder(string FilePath)
	{
		// Rejects a name that is empty, ".", or "..". Any folder part of the input is dropped, so
		// "x\y\a.pdf" becomes SaveToPath\a.pdf.
		string NameOnly = System.IO.Path.GetFileName(FilePath);
		if (NameOnly == null || NameOnly.Length == 0 || NameOnly == "." || NameOnly == "..")
			throw new ArgumentException("Invalid file name.");
		return System.IO.Path.Combine(SaveToPath, NameOnly);
	}

	private bool isFileSafe(ref string filename, ref string err, ListBox list)
	{
		try
		{
			EnsureChildControls();
			#region Check For Valid File Name
			filename = filename.Trim();

			// Checks run in this order: a dot must be present, then every character must be
			// allowed, then the name must not be a duplicate, and finally the extension must
			// match. The first failure sets err (as an HTML list item) and returns false.
			int indexOfDot = filename.LastIndexOf(".");
			if (indexOfDot < 0)
			{	
				err = "<li>The filename requires a file extension";
				return false;
			}

			foreach (char curr in filename)
			{
				// Only letters, digits, '.', '-', '_' and spaces are accepted. For example, "my
				// report.pdf" passes, while "a&b.pdf" fails at '&'.
				if (curr.ToString() != "." && curr.ToString() != "-" && curr.ToString() != "_" && curr.ToString() != " " && !Char.IsLetterOrDigit(curr))
				{
					err = "<li>Invalid filename.  The file name may have a symbol on it.";
					return false;
				}
			}

			if (filename.Length == 0)
			{
				err = "<li>Invalid filename.";
				return false;
			}

			//if Filename already exists, return false
			if ( filename != "")
			{
				foreach(ListItem li in list.Items)
				{
					// The comparison ignores case, so "Report.PDF" is refused when "report.pdf" is
					// already listed.
					if(String.Compare(li.Text, filename, true) == 0)
					{
						err = "<li>This document already exists";
						return false;
					}
				}
			}
			#endregion

			return CheckExtensions(ref filename, ref err);
		}
		catch(Exception ex)
		{
			lblError.Text = ex.Message.ToString();
			return false;
		}
	}

	private bool CheckExtensions(ref string filename, ref string err)
	{
		try
		{
			int indexOfDot = filename.LastIndexOf(".");
			// Passes when the last dot in the name starts one of the five suffixes. For
			// "q1.final.pdf", the last dot and the start of ".pdf" are both at index 8, so it
			// passes. "a.pdf.exe" fails. Because only the suffix start is compared, "a.docx" also
			// passes.
			if(filename.ToLower().LastIndexOf(".doc") != indexOfDot && filename.ToLower().LastIndexOf(".pdf") != indexOfDot && filename.ToLower().LastIndexOf(".ppt") != indexOfDot && filename.ToLower().LastIndexOf(".txt") != indexOfDot && filename.ToLower().LastIndexOf(".xls") != indexOfDot)
			{
				err = "This type of file cannot be uploaded.";
				return false;
			}

			return true;
		}
		catch(Exception ex)
		{
			lblError.Text = ex.Message.ToString();
			return false;
		}
	}

	/// <summary>
	/// Display All Files
	/// </summary>
	private void ShowAllFiles(string SaveToPath)
	{
		try
		{
			EnsureChildControls();
			ListItem TheItem;
			string FileName = "";
			// The list is rebuilt from the folder contents on every call, so it shows what is on
			// disk, including files not added through this control.
			lstDocs.Items.Clear();
			string[] FileArray = System.IO.Directory.GetFiles(SaveToPath);
			foreach(string filename in FileArray )
			{
				FileName = System.IO.Path.GetFileName(SaveToPath + filename);
				// Directory.GetFiles returns full paths, so each item's value is the full path and
				// its text is the bare name, matching what btnUpload_Click adds.
				TheItem = new ListItem(FileName, filename);
				lstDocs.Items.Add(TheItem);
			}
		}
		catch(Exception ex)
		{
			lblError.Text = ex.Message.ToString();
		}
	}
	
	public bool MoveAllFiles(string FromDirectory, string ToDirectory)
	{
		try
		{
			EnsureChildControls();
			// Moving a directory onto itself does nothing and returns true.
			if(FromDirectory != ToDirectory)
			{
				#region Validate New Path
				ValidatePath(ToDirectory);
				#endregion
			
				#region Move Files
				string FileCopyPath = "";
				string FileGetPath = "";

				// Only top-level files are moved. Each file is copied with overwrite and then its
				// source is deleted. Directory.Delete afterwards is not recursive, so it throws if
				// the source still holds subfolders. The method then returns false with the
				// message shown.
				string[] FileArray = System.IO.Directory.GetFiles(FromDirectory);
				foreach(string filename in FileArray )
				{
					FileGetPath = filename;
					FileCopyPath = System.IO.Path.Combine(ToDirectory, System.IO.Path.GetFileName(filename));
					System.IO.File.Copy(FileGetPath,FileCopyPath, true);
					System.IO.File.Delete(FileGetPath);
				}
				System.IO.Directory.Delete(FromDirectory);
				#endregion
			}
			return true;
		}
		catch(Exception ex)
		{
			lblError.Text = ex.Message.ToString();
			return false;
		}
	}
	
	/// <summary>
	/// Enable or Disable Buttons
	/// </summary>
	private void EnableButtons(bool val)
	{
		try
		{
			EnsureChildControls();
			Image_View.Enabled = val;
			btnDelete.Enabled = val;
			// Setting the index to -1 clears the selection, so the next click on the same item
			// still raises SelectedIndexChanged.
			if(!val)
				lstDocs.SelectedIndex = -1;
		}
		catch(Exception ex)
		{
			lblError.Text = ex.Message.ToString();
		}
	}
	/// <summary>
	/// Verify that Directories Exist
	/// </summary>
	private void ValidatePath(string DirectoryPath)
	{
		try
		{
			// Errors are only shown in the label, not rethrown. Callers go on even if the folder
			// could not be created.
			if(!System.IO.Directory.Exists(DirectoryPath))
				System.IO.Directory.CreateDirectory(DirectoryPath);
		}
		catch(Exception ex)
		{
			lblError.Text = ex.Message.ToString();
		}
	}
	
	private void Delete_From_File_Collection(string FileInfo)
	{
		try
		{
			if(All_Files.Length != 0)
			{
				// Rebuilds the string without every entry that matches FileInfo, ignoring case.
				// For example, removing "a" from "A,B,a" leaves "B". Empty entries from stray
				// commas are also dropped.
				string[] FileArray = All_Files.Split(',');
				All_Files = "";
				foreach(string filename in FileArray)
					if(filename.Length != 0 && String.Compare(filename, FileInfo, true) != 0)
						Add_To_File_Collection(filename);
			}
		}
		catch(Exception ex)
		{
			EnsureChildControls();
			lblError.Text = ex.Message.ToString();
		}
	}
	
	private void Add_To_File_Collection(string FileInfo)
	{
		try
		{
			// The first entry is stored without a leading comma. Later entries are added after a
			// comma, for example "x" then "x,y".
			if(All_Files.Length == 0)
				All_Files = FileInfo;
			else
				All_Files = All_Files + "," + FileInfo;
		}
		catch(Exception ex)
		{
			EnsureChildControls();
			lblError.Text = ex.Message.ToString();
		}
	}
	
	public string Get_All_Files()
	{
		try
		{
			// Removes at most one trailing comma. "x,y," becomes "x,y" and is also written back to
			// All_Files.
			if(All_Files.Length > 0)
				if(All_Files[All_Files.Length-1].ToString() == ",")
					All_Files = All_Files.Remove(All_Files.Length-1, 1);
					
			return All_Files;
		}
		catch(Exception ex)
		{
			EnsureChildControls();
			lblError.Text = ex.Message.ToString();
			return "";
		}
	}
	#endregion
	
	public string GetDesignTimeHtml()
	{
		// RenderWebPart catches its own errors and writes their message into the markup. So the
		// catch below sees only failures that happen outside that method. It writes the error to
		// the discarded writer and rethrows it.
		StringBuilder sb = new StringBuilder(10000);
		StringWriter sw = new StringWriter(sb);
		HtmlTextWriter output = new HtmlTextWriter(sw);
		
		try
		{
			RenderWebPart(output);
			return sb.ToString();
		}
		catch(Exception ex)
		{              
			output.Write(ex.ToString());
			throw ex;
		}
	}
	
}
}
