/*
 * Drives the storefront's forms, ApiDomain and CustomScrollBar with xUnit against a store server
 * over HTTP, checking cards and scrolling, the orders made per payment window and channel, payment
 * polling and install, download failure and the title-bar drag. Parallel runs are turned off
 * because the tests share the Global singleton, the server's Orders and the last line of log.txt.
 * The expected titles, prices and counts come from the server's catalog and goods data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WindowsFormsApp1;
using WindowsFormsApp1.entity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StoreTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Ui.Setup runs before every one.
        /// </summary>
        public StoreTests()
        {
            Ui.Setup();
        }

        private static Form2 ShowStore()
        {
            var store = new Form2();
            store.Show();
            // One DoEvents pass handles the messages Show queued before the caller reads the form.
            Application.DoEvents();
            return store;
        }

        private static Form3 OpenPayment()
        {
            // Fills the catalog and the chosen game in Global, as a card click does, before the
            // payment window is built.
            Global.Initialize().gameDetail = ApiDomain.I().GetGameDetails().Data;
            Global.Initialize().GameDetailChooseNow = Global.Initialize().gameDetail[0];
            var payment = new Form3();
            payment.Show();
            return payment;
        }

        [Fact]
        public void StoreWindowShowsOneCardPerGameAndScrolls()
        {
            var store = ShowStore();
            var cards = Ui.Field<List<CardControl>>(store, "cards");
            Assert.Equal(6, cards.Count);
            Assert.Equal("经典战役", cards[0].Title);
            Assert.NotNull(cards[0].GameImage);

            var bar = Ui.Field<CustomScrollBar>(store, "customScrollBar");
            var content = Ui.Field<Panel>(store, "contentPanel");
            // Worked out, the expected Maximum is 145.
            Assert.Equal(3 * 177 + 15 - 451 + 50, bar.Maximum);
            Ui.Call(store, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
            // One wheel notch (delta -120) moves the content 30 px up.
            Assert.Equal(-30, content.Top);
            bar.Value = bar.Maximum;
            // The content's Top follows the bar as minus its Value: at 145 it is -145.
            Assert.Equal(-bar.Maximum, content.Top);
        }

        [Fact]
        public void StoreServerDownLeavesAnEmptyStoreAndALogLine()
        {
            // With the server stopped the catalog call fails; finally restarts it so the later
            // tests still reach it.
            Store.Server.Stop();
            try
            {
                var store = ShowStore();
                Assert.Empty(Ui.Field<List<CardControl>>(store, "cards"));
                Assert.Contains("[ERROR]", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt")).Last());
            }
            finally
            {
                Store.Server.Start();
            }
        }

        [Fact]
        public void CardOfAGameNotOwnedOpensThePaymentWindowWithAnOrder()
        {
            var store = ShowStore();
            var orders = Ui.OrderCount();
            Ui.FindButton(Ui.Field<List<CardControl>>(store, "cards")[1], "立即安装").PerformClick();

            var payment = Ui.Newest<Form3>();
            Assert.NotNull(payment);
            Assert.False(store.Visible);
            Assert.Equal("扩展包", Global.Initialize().GameDetailChooseNow.Title);
            Assert.Equal("限时活动: 29.00元", Ui.Field<Label>(payment, "priceLabel").Text);
            // 158.00 less 29.00 gives the 129.00 saved.
            Assert.Equal("原价: 158.00元 已省 129.00元", Ui.Field<Label>(payment, "originalPrice").Text);
            Assert.NotNull(Ui.Field<Panel>(payment, "qrPanel").BackgroundImage);
            // Opening the payment window creates exactly one order on the server.
            Assert.Equal(orders + 1, Ui.OrderCount());
        }

        [Fact]
        public void SwitchingChannelMakesANewOrderInItsCurrency()
        {
            // Keys that exist before this test, so its own new orders can be told apart.
            var before = Ui.OrderKeys();
            var payment = OpenPayment();
            var orders = Ui.OrderCount();
            var qr = Ui.Field<Panel>(payment, "qrPanel").BackgroundImage;

            Assert.True(Ui.SwitchEndsTheOldPoll(payment, "PayPal", before));
            Assert.Equal("限时活动: 4.99元", Ui.Field<Label>(payment, "priceLabel").Text);
            Assert.NotSame(qr, Ui.Field<Panel>(payment, "qrPanel").BackgroundImage);
            Assert.Equal(orders + 1, Ui.OrderCount());

            // A channel without PayChannel only changes the hint.
            Ui.FindButton(payment, "客服").PerformClick();
            Assert.Equal("请使用 客服 扫码", Ui.Field<Label>(payment, "scanHint").Text);
            Assert.Equal("限时活动: 4.99元", Ui.Field<Label>(payment, "priceLabel").Text);
            // Still one new order: the hint-only channel made none.
            Assert.Equal(orders + 1, Ui.OrderCount());
        }

        [Fact]
        public void UnpaidOrdersStayUnpaidAndAPaidOneInstallsTheGame()
        {
            var before = Ui.OrderKeys();
            var payment = OpenPayment();
            var order = Ui.OrderKeys().Except(before).Single();
            // The condition never holds, so this waits out the full 500 while the order is still
            // unpaid, and the window must stay open.
            Ui.PumpUntil(() => false, 500);
            Assert.True(payment.Visible);
            Assert.Equal(0, ApiDomain.I().GetInfoV2(order).Data.Status);

            var forms4 = Application.OpenForms.OfType<Form4>().Count();
            // Takes the same lock as the server's handler threads; status 3 is paid, which the
            // next status poll reports.
            lock (Store.Server.Orders)
            {
                Store.Server.Orders[order] = 3;
            }
            Assert.True(Ui.PumpUntil(() => Application.OpenForms.OfType<Form4>().Count() > forms4));
            Assert.False(payment.Visible);
            // campaign.exe in the game folder shows that the download was unzipped there.
            Assert.True(File.Exists(Path.Combine(Global.Initialize().gamePath, "campaign.exe")));
        }

        [Fact]
        public void OwnedGameGoesStraightToTheDownload()
        {
            // Marking the game owned makes the card skip payment and open the download window.
            Global.Initialize().buyed = true;
            var store = ShowStore();
            var downloads = Application.OpenForms.OfType<Progress2>().Count();
            Ui.FindButton(Ui.Field<List<CardControl>>(store, "cards")[0], "立即安装").PerformClick();
            Assert.True(Ui.PumpUntil(() => Application.OpenForms.OfType<Progress2>().Count() > downloads));
            Assert.False(store.Visible);
        }

        [Fact]
        public void FailedDownloadIsShownAndLogged()
        {
            var forms4 = Application.OpenForms.OfType<Form4>().Count();
            // The server answers 404 for a path outside /download/, so this download fails.
            var download = new Progress2("http://localhost:5080/missing.zip");
            download.Show();
            // The status text is the only Label placed directly on the form; the banner's controls
            // are not direct children.
            var status = download.Controls.OfType<Label>().Single();
            Assert.True(Ui.PumpUntil(() => status.Text.StartsWith("下载失败")));
            // No Form4 opens after a failure.
            Assert.Equal(forms4, Application.OpenForms.OfType<Form4>().Count());
            Assert.Contains("[ERROR]", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt")).Last());
        }

        [Fact]
        public void RetentionDialogMakesItsOwnOrderAtTheSalePrice()
        {
            // Form3 opens this dialog, after a card click has chosen the game.
            Global.Initialize().GameDetailChooseNow = ApiDomain.I().GetGameDetails().Data[0];
            var before = Ui.OrderKeys();
            var dialog = new Form5();
            Assert.Equal("¥19.00", Ui.Field<Label>(dialog, "priceLabel").Text);
            Assert.Equal("¥29.00", Ui.Field<Label>(dialog, "originalPrice").Text);
            // Building Form5, without showing it, already creates its order.
            Assert.Equal(before.Count + 1, Ui.OrderCount());

            dialog.Show();
            Assert.True(Ui.SwitchEndsTheOldPoll(dialog, "PayPal", before));
            Assert.Equal("¥2.99", Ui.Field<Label>(dialog, "priceLabel").Text);
        }

        [Fact]
        public void ClosingThePaymentWindowOpensTheRetentionDialogWhoseCloseEndsTheProgram()
        {
            var output = Ui.RunChild("form5");
            Assert.NotNull(output);
            Assert.Contains("Form5 opened", output);
        }

        [Fact]
        public void InstallFinishedDialogStartsTheGameAndEnds()
        {
            var folder = Global.Initialize().gamePath;
            Assert.NotNull(Ui.RunChild("form4", folder));
            // The stub launcher writes launched.txt beside itself when the game starts.
            Assert.True(Ui.PumpUntil(() => File.Exists(Path.Combine(folder, "launched.txt"))));
        }

        [Fact]
        public void ApiDomainTalksToTheStoreServer()
        {
            var api = ApiDomain.I();
            Assert.Equal(6, api.GetGameDetails().Data.Count);
            Assert.EndsWith("/download/mods.zip", api.GetGameUrl("mods").Data.Url);
            Assert.False(api.GetGameUrl("unknown").Success);
            var goods = api.GetInstaller("USD").Data.Single();
            Assert.Equal(2.99m, goods.SalePrice);
            // There are no goods for EUR, so Success is false.
            Assert.False(api.GetInstaller("EUR").Success);

            var order = new PayInfo2Arg { PayChannel = "paypal", Currency = "USD", MachineCode = "{}", GoodsId = goods.GoodsId, Price = goods.Price };
            var first = api.GetPayV2(order).Data;
            var second = api.GetPayV2(order).Data;
            // Each pay call makes a new order key, even for the same arguments.
            Assert.NotEqual(first.HashKey, second.HashKey);
            Assert.Contains(first.HashKey, first.QrUrl);
            Assert.Equal(0, api.GetInfoV2(first.HashKey).Data.Status);
            Assert.False(api.GetInfoV2("unknown").Success);
            order.Price = 0.01m;
            // A price that is neither the goods' Price nor its SalePrice is refused.
            Assert.False(api.GetPayV2(order).Success);
        }

        [Fact]
        public void ScrollBarTrackClickAndThumbDragMoveTheValue()
        {
            var bar = new CustomScrollBar { Size = new Size(12, 400), Maximum = 400 };
            Ui.Call(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 399, 0));
            // Height 400 and range 0 to 400 give a 200 px thumb at the top; y 399 is on the track,
            // so the grab point is the thumb's middle (100) and Value = (399 - 100) * 400 / 200 =
            // 598, clamped to 400.
            Assert.Equal(400, bar.Value);
            Ui.Call(bar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 0, 0));
            // Dragging to y 0 gives (0 - 100) * 400 / 200 = -200, clamped to 0.
            Assert.Equal(0, bar.Value);
            Ui.Call(bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 0, 0));
            Ui.Call(bar, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 300, 0));
            // After MouseUp a move no longer drags, so Value stays 0.
            Assert.Equal(0, bar.Value);
        }

        [Fact]
        public void TitleBarDragsTheStoreWindow()
        {
            var store = ShowStore();
            Ui.Call(store, "panel1_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 100, 20, 0));
            Ui.Call(store, "panel1_MouseMove", null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            var cursor = Control.MousePosition;
            // The press at 100,20 in the title bar is kept as an offset, so the window's top-left
            // must be the cursor less 100,20.
            Assert.Equal(new Point(cursor.X - 100, cursor.Y - 20), store.Location);
        }
    }
}
