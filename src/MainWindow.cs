using System;
using System.Configuration;
using System.Windows.Forms;
using WebSockets.Server;

namespace BriroZa
{
    /// <summary>
    /// The launcher's window: holds the three message windows that the programs report to, and the
    /// server that the web page talks to.
    /// </summary>
    public class MainWindow : Form
    {
        public static OZRVMsgWnd m_RVMsgWnd;
        public static OZADMsgWnd m_ADMsgWnd;
        public static OZDummyMsgWnd m_DummyMsgWnd;

        private readonly WebServer _server;

        public MainWindow()
        {
            Text = "BriroZa";

            WebSocketLogger logger = new WebSocketLogger();

            m_RVMsgWnd = new OZRVMsgWnd();
            m_RVMsgWnd.setLogger(logger);
            m_ADMsgWnd = new OZADMsgWnd();
            m_ADMsgWnd.setLogger(logger);
            m_DummyMsgWnd = new OZDummyMsgWnd(logger);
            foreach (Form window in new Form[] { m_RVMsgWnd, m_ADMsgWnd, m_DummyMsgWnd })
            {
                // Reading Handle creates the window without showing it
                logger.Information(GetType(), "{0} handle: {1}", window.GetType().Name, window.Handle);
            }

            ServiceFactory serviceFactory = new ServiceFactory(ConfigurationManager.AppSettings["WebRoot"], logger);
            _server = new WebServer(serviceFactory, logger);
            _server.Listen(Convert.ToInt32(ConfigurationManager.AppSettings["Port"]));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _server.Dispose();
            base.OnFormClosed(e);
        }
    }
}
