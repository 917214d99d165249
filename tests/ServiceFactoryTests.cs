/*
 * Checks which IService ServiceFactory.CreateInstance picks. A WebSocket on one of the five
 * service paths gets that service's WebSocket class, a GET under a service prefix gets its HTTP
 * class, and a POST to a key path gets HttpPostService. Anything else gets BadRequestService.
 */
using System;
using System.IO;
using BriroZa.ozad;
using BriroZa.ozav;
using BriroZa.ozel;
using BriroZa.ozis;
using BriroZa.ozrv;
using WebSockets.Server;
using WebSockets.Server.Http;
using Xunit;

namespace BriroZa.Tests
{
    [Collection("Program")]
    public class ServiceFactoryTests
    {
        /// <summary>
        /// The bad-request rows show that WebSocket paths must match exactly, a trailing slash
        /// being enough to fail, that a GET needs a service prefix, and that an Unknown connection
        /// type fails even on a valid path.
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.WebSocket, "/ozrvservice", typeof(OZWebSocketService))]
        [InlineData(ConnectionType.WebSocket, "/ozisservice", typeof(OZISWebSocketService))]
        [InlineData(ConnectionType.WebSocket, "/ozavservice", typeof(OZAVWebSocketService))]
        [InlineData(ConnectionType.WebSocket, "/ozadservice", typeof(OZADWebSocketService))]
        [InlineData(ConnectionType.WebSocket, "/ozelservice", typeof(OZELWebSocketService))]
        [InlineData(ConnectionType.HttpGet, "/ozrvservice/index.html", typeof(OZRVHttpService))]
        [InlineData(ConnectionType.HttpGet, "/ozisservice/index.html", typeof(OZISHttpService))]
        [InlineData(ConnectionType.HttpGet, "/ozavservice/index.html", typeof(OZAVHttpService))]
        [InlineData(ConnectionType.HttpGet, "/ozadservice/index.html", typeof(OZADHttpService))]
        [InlineData(ConnectionType.HttpGet, "/ozelservice/index.html", typeof(OZELHttpService))]
        [InlineData(ConnectionType.HttpPost, "/k1", typeof(HttpPostService))]
        [InlineData(ConnectionType.WebSocket, "/ozrvservice/", typeof(BadRequestService))]
        [InlineData(ConnectionType.HttpGet, "/index.html", typeof(BadRequestService))]
        [InlineData(ConnectionType.Unknown, "/ozrvservice", typeof(BadRequestService))]
        public void CreateInstanceChoosesTheServiceByConnectionTypeAndPath(ConnectionType connectionType, string path, Type serviceType)
        {
            ServiceFactory serviceFactory = new ServiceFactory(string.Empty, Launcher.Logger);

            // Only the type of the result is checked; Respond is never called, so the connection
            // needs no real stream or client.
            IService service = serviceFactory.CreateInstance(new ConnectionDetails(Stream.Null, null, path, connectionType, string.Empty));

            Assert.IsType(serviceType, service);
        }
    }
}
