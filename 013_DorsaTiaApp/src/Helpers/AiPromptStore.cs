/*
 * Keeps AI prompt texts as .txt files in a Dorsatia/AiPrompts folder under the user's Documents
 * folder, seeded from prompt files embedded as Avalonia assets. Every public method goes through
 * GetDirectory, which creates the folder on demand, so no setup call is needed first.
 * EnsureDefaults copies only the missing defaults, while ResetToDefaults overwrites all four of
 * them. List, Read and Save then work on whatever files are present, including ones the user
 * added.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Avalonia.Platform;

namespace DorsaTia.App.Helpers;

public static class AiPromptStore
{
	public const string DefaultSelectedPrompt = "Simple-Prompt";

	/// <summary>
	/// The four names with an embedded asset; both seeding methods loop over this array, so adding
	/// a default also needs a matching asset.
	/// </summary>
	private static readonly string[] DefaultPromptNames = new string[4] { "Extended-Prompt", "No-Gas-No-Restaurants-Prompt", "Simple-Prompt", "Standard-Prompt" };

	public static string GetDirectory()
	{
		string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dorsatia", "AiPrompts");
		Directory.CreateDirectory(directory);
		return directory;
	}

	public static void EnsureDefaults()
	{
		string directory = GetDirectory();
		string[] defaultPromptNames = DefaultPromptNames;
		foreach (string promptName in defaultPromptNames)
		{
			string path = Path.Combine(directory, promptName + ".txt");
			if (!File.Exists(path))
			{
				// Existing files are skipped, so edits the user made to a default prompt survive
				// this call.
				CopyEmbeddedPrompt(promptName, path);
			}
		}
	}

	public static void ResetToDefaults()
	{
		string directory = GetDirectory();
		string[] defaultPromptNames = DefaultPromptNames;
		foreach (string promptName in defaultPromptNames)
		{
			// Copies without checking, so edited defaults are replaced, while extra user prompts
			// with other names are left alone.
			CopyEmbeddedPrompt(promptName, Path.Combine(directory, promptName + ".txt"));
		}
	}

	private static void CopyEmbeddedPrompt(string name, string targetPath)
	{
		try
		{
			Uri uri = new Uri("avares://DorsaTia.App/Assets/AiPrompts/" + name + ".txt");
			using Stream stream = AssetLoader.Open(uri);
			using StreamReader streamReader = new StreamReader(stream);
			string content = streamReader.ReadToEnd();
			File.WriteAllText(targetPath, content);
		}
		catch (Exception ex)
		{
			// A missing asset or an I/O error is only traced, so the loop in the caller goes on
			// with the remaining prompts.
			Trace.WriteLine("AiPromptStore.CopyEmbeddedPrompt('" + name + "') failed: " + ex.Message);
		}
	}

	public static List<string> List()
	{
		IEnumerable<string> source = from n in Directory.GetFiles(GetDirectory(), "*.txt").Select(Path.GetFileNameWithoutExtension)
			where !string.IsNullOrEmpty(n)
			select n;
		// Sorting ignores case, so "extended-Prompt" still lists before "Simple-Prompt".
		return source.OrderBy((string n) => n, StringComparer.OrdinalIgnoreCase).ToList();
	}

	public static string? Read(string name)
	{
		// Returns null rather than throwing, both for an empty name and for a file that does not
		// exist.
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		string path = Path.Combine(GetDirectory(), name + ".txt");
		if (!File.Exists(path))
		{
			return null;
		}
		return File.ReadAllText(path);
	}

	public static void Save(string name, string text)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return;
		}
		char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
		// Splitting on invalid characters and concatenating the pieces removes those characters,
		// e.g. "a/b" is saved as "ab", and List reports it under that name.
		string value = string.Concat(name.Split(invalidFileNameChars));
		string path = Path.Combine(GetDirectory(), value + ".txt");
		// A null text writes an empty file.
		File.WriteAllText(path, text ?? string.Empty);
	}
}
