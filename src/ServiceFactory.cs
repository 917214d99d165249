using System;
using System.IO;
using System.Reflection;
using WebSockets.Common;
using WebSockets.Server;
using WebSockets.Server.Http;
using BriroZa.ozrv;
using BriroZa.ozis;
using BriroZa.ozav;
using BriroZa.ozad;
using BriroZa.ozel;

namespace BriroZa
{
	/// <summary>
	/// Service factory: creating an instance of a certain service class when connection details of a client are known.
	/// Implements the IServiceFactory interface (which is part of the WebSockets framework).
	/// </summary>
	class ServiceFactory : IServiceFactory
	{
		// The logger used to produce log output.
		private readonly IWebSocketLogger _logger;

		// The path where the script resources on the server can be found.
		private readonly string _webRoot;

		/// <summary>
		/// Helper function to check the web root folder.
		/// </summary>
		/// <returns>The web root folder.</returns>
		private string GetWebRoot()
		{
			// Check whether the configured web root folder does exist
			if (!string.IsNullOrEmpty(_webRoot) && Directory.Exists(_webRoot))
			{
				// Yes, return it
				return _webRoot;
			}

			// Web root folder was not configured, return the folder where this program resides
			return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
		}

		/// <summary>
		/// Constructor: setting the logger and service information.
		/// </summary>
		/// <param name="webRoot">The web root folder.</param>
		/// <param name="logger">The logger used to produce log output.</param>
		public ServiceFactory(string webRoot, IWebSocketLogger logger)
		{
			// Set the logger
			_logger = logger;

			// Set the web root folder
			_webRoot = string.IsNullOrEmpty(webRoot) ? GetWebRoot() : webRoot;

			// Checked after the fallback, so a non-empty webRoot that does not exist is kept as
			// given and not swapped for the program folder. GetWebRoot is called while _webRoot is
			// still null, so from the constructor it always returns the program folder.
			if (!Directory.Exists(_webRoot))
			{
				_logger.Warning
				(
					GetType(), 
					"Web root not found: {0}",
					_webRoot
				);
				// The early return only skips the information log. _webRoot keeps the missing
				// path, and every HTTP GET and POST service created later still receives it.
				return;
			}

			// Log the web root folder
			_logger.Information
			(
				GetType(), 
				"Web root: {0}",
				_webRoot
			);
		}

		/// <summary>
		/// Creating a service object based on the client details or header info:
		/// - web socket connection to one of the services
		/// - HTTP GET request for one of the service pages
		/// - HTTP POST request
		/// </summary>
		/// <param name="connectionDetails">The client details.</param>
		/// <returns>The service that will handle the connection.</returns>
		public IService CreateInstance(ConnectionDetails connectionDetails)
		{
			// Check the connection type
			switch (connectionDetails.ConnectionType)
			{
				// Web socket connections
				case ConnectionType.WebSocket:
					// Web socket connection to the runtime service
					if (connectionDetails.Path == "/ozrvservice")
					{
						// Return runtime Web socket service
						return new OZWebSocketService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Header, 
							_logger
						);
					}

					// Web socket connection to the IS service
					if (connectionDetails.Path == "/ozisservice")
					{
						// Return IS Web socket service
						return new OZISWebSocketService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Header, 
							_logger
						);
					}

					// Web socket connection to the AV service
					if (connectionDetails.Path == "/ozavservice")
					{
						// Return AV Web socket service
						return new OZAVWebSocketService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Header, 
							_logger
						);
					}

					// Web socket connection to the AD service
					if (connectionDetails.Path == "/ozadservice")
					{
						// Return AD Web socket service
						return new OZADWebSocketService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Header, 
							_logger
						);
					}

					// Web socket connection to the EL service
					if (connectionDetails.Path == "/ozelservice")
					{
						// Return EL Web socket service
						return new OZELWebSocketService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Header, 
							_logger
						);
					}
					// Web socket paths must match exactly, so a query string or trailing slash
					// fails to match. An unmatched path ends here and falls through to the bad
					// request service.
					break;

				// HTTP GET request
				case ConnectionType.HttpGet:

					// Download the runtime service page?
					if (connectionDetails.Path.IndexOf("/ozrvservice") == 0)
					{
						// Return runtime HTTP service
						return new OZRVHttpService
						(
							connectionDetails.Stream,
							connectionDetails.TcpClient,
							connectionDetails.Path,
							12,
							_webRoot,
							_logger
						);
					}

					// Download the IS service page?
					if (connectionDetails.Path.IndexOf("/ozisservice") == 0)
					{
						// Return IS HTTP service
						return new OZISHttpService
						(
							connectionDetails.Stream,
							connectionDetails.TcpClient,
							connectionDetails.Path,
							12,
							_webRoot,
							_logger
						);
					}

					// Download the AV service page?
					if (connectionDetails.Path.IndexOf("/ozavservice") == 0)
					{
						// Return AV HTTP service
						return new OZAVHttpService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Path, 
							12,
							_webRoot,
							_logger
						);
					}

					// Download the AD service page?
					if (connectionDetails.Path.IndexOf("/ozadservice") == 0)
					{
						// Return AD HTTP service
						return new OZADHttpService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Path, 
							12,
							_webRoot,
							_logger
						);
					}

					// Download the EL service page?
					if (connectionDetails.Path.IndexOf("/ozelservice") == 0)
					{
						// Return EL HTTP service
						return new OZELHttpService
						(
							connectionDetails.Stream, 
							connectionDetails.TcpClient, 
							connectionDetails.Path, 
							12,
							_webRoot,
							_logger
						);
					}
					// GET paths match by prefix only, so versioned sub-paths such as
					// "/ozrvservice/..." reach the page service. A GET path that matches no prefix
					// gets the bad request service. Any path that starts with a prefix also
					// matches, including "/ozrvservicex". A new GET prefix that begins with an
					// existing one must be checked before it, or it is never reached.
					break;

				// HTTP POST request
				case ConnectionType.HttpPost:
					// Return HTTP POST service
					return new HttpPostService
					(
						connectionDetails.Stream, 
						connectionDetails.Path, 
						_webRoot, 
						_logger
					);
			}

			// Return bad request service
			return new BadRequestService
			(
				connectionDetails.Stream, 
				connectionDetails.Header, 
				_logger
			);
		}
	}
}
