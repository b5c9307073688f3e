/*
 * Round-trips GpiFile objects through GpiWriter.ToArray and GpiReader.Read. Categories must keep
 * their order, and points their names, address and coordinates to four decimals. Strict reading
 * throws InvalidDataException on a truncated or all-zero file. Tolerant reading, with a second
 * argument of true, returns what it could read, with IsComplete false and a list of Problems. The
 * last test patches the written bytes to check that a category reference inside a point is not
 * taken for an image.
 */
using System.IO;
using DorsaTia.GPIWriterReader;
using Xunit;

namespace DorsaTia.Tests;

public class GpiRoundTripTests
{
    // The program registers the code-page provider before it writes GPI files (013 GpiEncodings).
    static GpiRoundTripTests() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

    [Fact]
    public void WritesCategoriesAndPointsAndReadsThemBack()
    {
        var file = new GpiFile { Language = "EN" };
        var fuel = new GpiCategory("Fuel");
        fuel.Points.Add(new GpiPoint
        {
            Latitude = 47.2692, Longitude = 11.4041, Name = "Station Innsbruck", Description = "24h",
            Address = new GpiAddress { City = "Innsbruck", Country = "AT" }
        });
        fuel.Points.Add(new GpiPoint { Latitude = 46.4983, Longitude = 11.3548, Name = "Bozen Nord" });
        var passes = new GpiCategory("Passes");
        passes.Points.Add(new GpiPoint { Latitude = 47.0742, Longitude = 12.8421, Name = "Hochtor" });
        file.Categories.Add(fuel);
        file.Categories.Add(passes);

        GpiFile back = GpiReader.Read(GpiWriter.ToArray(file));

        Assert.True(back.IsComplete);
        Assert.Equal(new[] { "Fuel", "Passes" }, back.Categories.Select(c => c.Name));
        Assert.Equal(2, back.Categories[0].Points.Count);
        GpiPoint p = back.Categories[0].Points.Single(x => x.Name == "Station Innsbruck");
        // Only four decimals are compared, so the stored coordinates may differ below that.
        Assert.Equal(47.2692, p.Latitude, 4);
        Assert.Equal(11.4041, p.Longitude, 4);
        Assert.Equal("Innsbruck", p.Address.City);
        Assert.Equal("Hochtor", back.Categories[1].Points.Single().Name);
    }

    [Fact]
    public void StrictReadRejectsCutOffFileAndTolerantReadListsTheProblem()
    {
        var file = new GpiFile();
        var cat = new GpiCategory("A");
        cat.Points.Add(new GpiPoint { Latitude = 1, Longitude = 2, Name = "P" });
        file.Categories.Add(cat);
        byte[] data = GpiWriter.ToArray(file);
        // Dropping the last 8 bytes cuts the file inside its final data.
        byte[] cut = data.Take(data.Length - 8).ToArray();

        Assert.Throws<InvalidDataException>(() => GpiReader.Read(cut));
        GpiFile tolerant = GpiReader.Read(cut, true);
        Assert.False(tolerant.IsComplete);
        Assert.NotEmpty(tolerant.Problems);
        // 64 zero bytes fail strict reading even though nothing in them is cut off.
        Assert.Throws<InvalidDataException>(() => GpiReader.Read(new byte[64]));
    }

    [Fact]
    public void CategoryReferenceOfAPointIsNotReadAsAnImage()
    {
        var file = new GpiFile();
        var cat = new GpiCategory("A");
        cat.Points.Add(new GpiPoint { Latitude = 1, Longitude = 2, Name = "P", ImageJpeg = new byte[] { 0xab } });
        file.Categories.Add(cat);
        byte[] data = GpiWriter.ToArray(file);
        // The point's one-byte image record becomes a category reference to the categories 1, 2 and 3.
        byte[] image = { 0x0d, 0, 0, 0, 6, 0, 0, 0, 0, 1, 0, 0, 0, 0xab };
        // Finds the one offset where the image record occurs; Single fails the test if the pattern
        // is absent or appears twice, so the patch cannot land in the wrong place.
        int at = Enumerable.Range(0, data.Length - image.Length).Single(i => data.Skip(i).Take(image.Length).SequenceEqual(image));
        // The replacement has the same 14-byte length, so every later offset in the file stays
        // valid.
        new byte[] { 6, 0, 0, 0, 6, 0, 0, 0, 1, 0, 2, 0, 3, 0 }.CopyTo(data, at);

        GpiPoint p = GpiReader.Read(data).Categories.Single().Points.Single();

        Assert.Equal("P", p.Name);
        // The reader must keep the point but take no image from the patched record.
        Assert.Null(p.ImageJpeg);
    }
}
