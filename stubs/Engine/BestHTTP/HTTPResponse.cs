// Stand-in for BestHTTP's HTTPResponse: status, message and the body as bytes, text or a texture of the image's size.
using System.Text;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPResponse
    {
        string text;
        Texture2D texture;

        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
        }

        public int StatusCode { get; }
        public string Message { get; }
        public byte[] Data { get; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public string DataAsText => text ??= Encoding.UTF8.GetString(Data);

        // A blank texture as large as the PNG or JPEG in the body (1x1 when the size is not found).
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (texture != null) return texture;
                (int w, int h) = ImageSize(Data);
                return texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
            }
        }

        static int BigEndian(byte[] d, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | d[at + i];
            return v;
        }

        static (int, int) ImageSize(byte[] d)
        {
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return (BigEndian(d, 16, 4), BigEndian(d, 20, 4));
            if (d.Length > 2 && d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < d.Length && d[i] == 0xFF;)
                {
                    int marker = d[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return (BigEndian(d, i + 7, 2), BigEndian(d, i + 5, 2));
                    i += 2 + BigEndian(d, i + 2, 2);
                }
            }
            return (1, 1);
        }
    }
}
