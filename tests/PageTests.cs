/*
 * Drives the example site over HTTP like a browser posting back its form, and checks both the
 * returned HTML and the files left in the save folder. ExampleHost is a class fixture, so one host
 * process serves all the PageTests and is killed after them. Each postback carries hidden state
 * taken from the last response kept in page, so a test calls Get before its first post.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace File_Control_Web_Part.Tests
{
/// <summary>
/// Starts example/start in a process group of its own, and ends the group when the tests finish.
/// </summary>
public class ExampleHost : IDisposable
{
	public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
	private Process host;

	public ExampleHost()
	{
		string start = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/start"));
		// setsid puts the script in a new session and process group whose id equals its pid, which
		// lets Dispose end the script and everything it started with one kill.
		host = Process.Start(new ProcessStartInfo("setsid", start) { UseShellExecute = false });
		// Polls once a second, so the site has about a minute to answer the root URL; any
		// exception counts as not ready yet.
		for (int i = 0; i < 60; i++)
		{
			try
			{
				Client.GetStringAsync("").Wait();
				return;
			}
			catch
			{
				Thread.Sleep(1000);
			}
		}
		Dispose();
		throw new TimeoutException("example/start did not answer");
	}

	public void Dispose()
	{
		// The leading minus sends the signal to the whole process group, and the double dash keeps
		// kill from reading it as an option.
		Process.Start("kill", "-- -" + host.Id).WaitForExit();
	}
}

/// <summary>
/// The page jobs, posted back as a browser does.
/// </summary>
public class PageTests : IClassFixture<ExampleHost>
{
	private const string SaveFolder = "/tmp/file-control/";
	private HttpClient client;
	private string page;

	public PageTests(ExampleHost host)
	{
		client = host.Client;
		// xUnit builds a new instance for each test, so every test starts without the save folder.
		if (Directory.Exists(SaveFolder))
			Directory.Delete(SaveFolder, true);
	}

	[Fact]
	public void ShowCreatesTheFolderAndListsItsFiles()
	{
		Get();
		Assert.True(Directory.Exists(SaveFolder));
		Place("Old.txt");
		Assert.Contains(">Old.txt</option>", Get());
	}

	[Fact]
	public void UploadSavesAndListsTheFile()
	{
		Get();
		foreach (string name in new[] { "Report 1.pdf", "notes.txt" })
		{
			Upload(name);
			Assert.True(File.Exists(SaveFolder + name));
			Assert.Contains("<option value=\"" + SaveFolder + name + "\">" + name + "</option>", page);
		}
	}

	[Fact]
	public void UploadShowsWhyANameIsRefused()
	{
		Place("Old.txt");
		Directory.CreateDirectory(SaveFolder + "Folder.pdf");
		// Pairs of upload name and expected message; Folder.pdf clashes with the directory made
		// above and Old.txt with the placed file.
		string[] refused = {
			"", "No file specified to upload",
			"setup", "The filename requires a file extension",
			"bad$name.pdf", "The file name may have a symbol on it.",
			"tool.exe", "This type of file cannot be uploaded.",
			"notes.txt.bak", "This type of file cannot be uploaded.",
			"Folder.pdf", "Unable to save document.",
			"Old.txt", "This document already exists" };
		for (int i = 0; i < refused.Length; i += 2)
		{
			Get();
			Assert.Contains(refused[i + 1], Upload(refused[i]));
		}
		// No refused upload may leave a file behind, and GetFiles does not list the Folder.pdf
		// directory.
		Assert.Equal(new[] { SaveFolder + "Old.txt" }, Directory.GetFiles(SaveFolder));
	}

	[Fact]
	public void SelectEnablesDeleteAndView()
	{
		Place("Report 1.pdf");
		Get();
		// Matches the delete button's tag up to its closing bracket, so disabled is looked for
		// only in that tag.
		Assert.Contains("disabled", Regex.Match(page, "name=\"Files\\$btnDelete\"[^>]*").Value);
		Select("Report 1.pdf");
		Assert.DoesNotContain("disabled", Regex.Match(page, "name=\"Files\\$btnDelete\"[^>]*").Value);
		Assert.Contains("onclick=\"javascript:window.open(&#39;/docs/Report 1.pdf&#39;", page);
		Assert.Equal("content", Get("docs/Report%201.pdf"));
	}

	[Fact]
	public void DeleteRemovesTheFileAndItsEntry()
	{
		Place("Report 1.pdf");
		Place("Old.txt");
		Get();
		Select("Report 1.pdf");
		Post(null, "Files$btnDelete", "Delete", "Files$lstDocs", SaveFolder + "Report 1.pdf");
		Assert.False(File.Exists(SaveFolder + "Report 1.pdf"));
		Assert.DoesNotContain("Report 1.pdf</option>", page);
		Assert.Contains(">Old.txt</option>", page);
	}

	private void Place(string name)
	{
		Directory.CreateDirectory(SaveFolder);
		File.WriteAllText(SaveFolder + name, "content");
	}

	private string Get(string path = "")
	{
		return page = client.GetStringAsync(path).Result;
	}

	private string Upload(string name)
	{
		return Post(name, "Files$btnUpload", "Upload");
	}

	private string Select(string name)
	{
		// Names the list as __EVENTTARGET, as a browser does when a control posts back on change,
		// with the chosen path as its value.
		return Post(null, "__EVENTTARGET", "Files$lstDocs", "Files$lstDocs", SaveFolder + name);
	}

	/// <summary>
	/// Posts the form back with the page's own state, the given fields and, unless fileName is null, a file.
	/// </summary>
	private string Post(string fileName, params string[] fields)
	{
		MultipartFormDataContent form = new MultipartFormDataContent();
		form.Add(new StringContent(Hidden("__VIEWSTATE")), "__VIEWSTATE");
		form.Add(new StringContent(Hidden("__EVENTVALIDATION")), "__EVENTVALIDATION");
		for (int i = 0; i < fields.Length; i += 2)
			form.Add(new StringContent(fields[i + 1]), fields[i]);
		if (fileName != null)
		{
			ByteArrayContent file = new ByteArrayContent(Encoding.ASCII.GetBytes("content"));
			file.Headers.Add("Content-Disposition", "form-data; name=\"Files$filePSE\"; filename=\"" + fileName + "\"");
			form.Add(file);
		}
		return page = client.PostAsync("Default.aspx", form).Result.Content.ReadAsStringAsync().Result;
	}

	private string Hidden(string name)
	{
		// Takes the value of the first input with that name in the last page, or an empty string
		// when none matches.
		return Regex.Match(page, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
	}
}
}
