/*
 * Sends a text prompt to the Gemini generateContent endpoint and returns the first text part of
 * the reply as a read-only UTF-8 stream. The response classes below mirror only the JSON path that
 * is read: candidates, content, parts, text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DorsaTia.Services
{
  public class GeminiAiServices
  {
    public async Task<MemoryStream> GenerateHtmlFromGeminiAsync(string prompt, string apiKey)
    {
      if (string.IsNullOrWhiteSpace(prompt))
        throw new ArgumentException("Prompt must not be empty.", nameof(prompt));

      if (string.IsNullOrWhiteSpace(apiKey))
        throw new ArgumentException("API key must not be empty.", nameof(apiKey));

      // Trimming keeps stray whitespace from a pasted key out of the query string.
      apiKey = apiKey.Trim();

      // The key is sent as a query parameter rather than as a header.
      var requestUri =
        "https://generativelanguage.googleapis.com/v1beta/models/gemini-2.0-flash:generateContent?key=" + apiKey;

      // Builds the minimal body {"contents":[{"parts":[{"text":prompt}]}]}, which is one turn with
      // one text part.
      var requestBody = new
      {
        contents = new[]
        {
                    new
                    {
                        parts = new[]
                        {
                            new { text = prompt }
                        }
                    }
                }
      };

      var json = JsonSerializer.Serialize(requestBody);

      // A new client is created and disposed on each call.
      using var httpClient = new HttpClient();
      var content = new StringContent(json, Encoding.UTF8, "application/json");

      var response = await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
      // A non-success status throws HttpRequestException here, before the body is read.
      response.EnsureSuccessStatusCode();

      var responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

      // Case-insensitive matching lets the camelCase JSON names fill these PascalCase properties,
      // and unknown fields are ignored.
      var geminiResponse = JsonSerializer.Deserialize<GeminiResponse>(responseJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
      var textResponse = geminiResponse?.Candidates?.FirstOrDefault()?.Content?.Parts?.FirstOrDefault()?.Text;

      // A reply with no candidates or with empty text becomes an exception rather than an empty
      // stream.
      if (string.IsNullOrWhiteSpace(textResponse))
        throw new InvalidOperationException("Gemini returned no HTML content.");

      // Ergebnis als HTML-Stream zurückgeben
      var htmlBytes = Encoding.UTF8.GetBytes(textResponse);
      // The stream starts at position 0 and cannot be written to.
      return new MemoryStream(htmlBytes, writable: false);
    }
  }

  public class GeminiResponse
  {
    public Candidate[] Candidates { get; set; }
  }

  public class Candidate
  {
    public Content Content { get; set; }
  }

  public class Content
  {
    public Part[] Parts { get; set; }
  }

  public class Part
  {
    public string Text { get; set; }
  }
}
