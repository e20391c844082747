// Stands in for the game maker's promotion service: the list of its games (games.json beside the program) with their icons and promo images as blank PNGs.
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace CloudServer;

public static class Promo
{
    private const int IconSize = 128, PromoWidth = 640, PromoHeight = 360;

    public static void Map(WebApplication app)
    {
        app.MapGet("/games", (HttpRequest request) =>
        {
            var games = Games();
            var root = request.Scheme + "://" + request.Host;
            foreach (JsonObject game in games)
            {
                game["iconUrl"] = root + "/games/" + game["id"] + "/icon.png";
                game["promoImageUrl"] = root + "/games/" + game["id"] + "/promo.png";
            }
            return Api.Ok(games);
        });
        app.MapGet("/games/{id}/{image}", (string id, string image) =>
        {
            if (!Games().Any(g => (string)g["id"] == id) || (image != "icon.png" && image != "promo.png"))
            {
                throw new ApiException(404, 404, "no image " + image + " of game " + id);
            }
            return Results.Bytes(image == "icon.png" ? Png(IconSize, IconSize) : Png(PromoWidth, PromoHeight), "image/png");
        });
    }

    private static JsonArray Games()
    {
        return (JsonArray)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "games.json")));
    }

    /// <summary>A white RGB image: signature, header, the zlib-packed rows (filter byte 0 each) and the end chunk.</summary>
    private static byte[] Png(int width, int height)
    {
        var rows = new byte[height * (1 + width * 3)];
        for (int y = 0; y < height; y++)
        {
            Array.Fill(rows, (byte)255, y * (1 + width * 3) + 1, width * 3);
        }
        var packed = new MemoryStream();
        using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
        {
            zlib.Write(rows);
        }
        var header = new byte[13];
        BigEndian(header, 0, width);
        BigEndian(header, 4, height);
        header[8] = 8;
        header[9] = 2;
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var typed = new byte[4 + data.Length];
        System.Text.Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
        data.CopyTo(typed, 4);
        var word = new byte[4];
        BigEndian(word, 0, data.Length);
        png.Write(word);
        png.Write(typed);
        BigEndian(word, 0, (int)Crc(typed));
        png.Write(word);
    }

    private static uint Crc(byte[] bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
        }
        return ~crc;
    }

    private static void BigEndian(byte[] buffer, int at, int value)
    {
        buffer[at] = (byte)(value >> 24);
        buffer[at + 1] = (byte)(value >> 16);
        buffer[at + 2] = (byte)(value >> 8);
        buffer[at + 3] = (byte)value;
    }
}
