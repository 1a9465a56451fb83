/*
 * State shared by the storefront windows. The first Initialize() reads the pay channels from
 * payment.json beside the program and the game folder from the GamePath setting (default Games),
 * relative to the program's folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using QRCoder;
using WindowsFormsApp1.entity;

namespace WindowsFormsApp1
{
    public class Global
    {
        private static Global global;

        public List<GameDetail> gameDetail;
        public GameDetail GameDetailChooseNow;
        /// <summary>
        /// Whether the game is owned; the program leaves it false.
        /// </summary>
        public bool buyed;
        public PaymentDataModel pdm;
        public string gamePath;

        public static Global Initialize()
        {
            if (global == null)
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                global = new Global
                {
                    pdm = JsonConvert.DeserializeObject<PaymentDataModel>(File.ReadAllText(Path.Combine(folder, "payment.json"))),
                    gamePath = Path.Combine(folder, ConfigurationManager.AppSettings["GamePath"] ?? "Games")
                };
            }
            return global;
        }

        public Image GenerateQrCode(string text, int width, int height)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            using (var code = new QRCode(data))
            using (var bitmap = code.GetGraphic(10))
            {
                return new Bitmap(bitmap, width, height);
            }
        }

        public Image LoadByHttpWebRequest(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return Image.FromStream(memory);
            }
        }
    }
}
