/*
 * Produces a self-contained HTML status page as a string, with the caller's message placed in the
 * upgrade-message paragraph. The page's script sends an uncached HEAD request to its own URL every
 * five seconds. It counts any response as a success, whatever its status code, and a network error
 * resets the count to zero. Once two successes are counted, each further successful poll also
 * sends one more HEAD request, and if that returns, the browser goes to the site root.
 */
using valdetor.SuperLogging;

namespace dorroNix
{
    /// <summary>
    /// Holds only a static builder and caches nothing, so each call formats the full page again.
    /// </summary>
    internal class AppOflineFileHelper
    {
        /// <summary>
        /// A null or empty message leaves the upgrade-message paragraph blank, while the fixed
        /// status paragraph below it still shows.
        /// </summary>
        public static string GetAppOflineFileContent(string message)
        {
            // This is a verbatim interpolated string, so every CSS and JavaScript brace is doubled
            // and only {message} is substituted; a single undoubled brace breaks the format. The
            // redirect targets '/', not the current URL, so a page served under a subpath still
            // lands on the site root.
            return $@"
<!DOCTYPE html>
<html lang=""en"">
<head>
  <meta charset=""UTF-8"" />
  <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
  <title>cyraNex Upgrade</title>
  <link href=""https://fonts.googleapis.com/css2?family=Roboto:wght@400;500;700&display=swap"" rel=""stylesheet"">
  <style>
      body {{
          background-color: #e8efff;
          font-family: 'Roboto', sans-serif;
          color: #333;
          margin: 0;
          padding: 0;
          display: flex;
          align-items: center;
          justify-content: center;
          height: 100vh;
      }}
      .container {{
          background: #ffffff;
          padding: 50px;
          border-radius: 12px;
          box-shadow: 0 10px 20px rgba(0, 0, 0, 0.1);
          text-align: center;
          max-width: 600px;
          width: 90%;
      }}
      h1 {{
          font-size: 2.4em;
          color: #4a90e2;
          margin-bottom: 15px;
          font-weight: 700;
      }}
      p {{
          font-size: 1.2em;
          line-height: 1.6;
          color: #555;
      }}
      button {{
          margin-top: 25px;
          padding: 12px 25px;
          font-size: 1em;
          border: none;
          border-radius: 8px;
          background-color: #4a90e2;
          color: white;
          cursor: pointer;
          transition: background-color 0.3s, transform 0.2s;
      }}
      button:hover {{
          background-color: #357ab8;
          transform: translateY(-2px);
      }}
      button:active {{
          transform: translateY(0);
      }}
      .loader {{
          border: 6px solid #f3f3f3;
          border-top: 6px solid #4a90e2;
          border-radius: 50%;
          width: 50px;
          height: 50px;
          animation: spin 1s linear infinite;
          margin: 30px auto;
      }}
      @keyframes spin {{
          0% {{ transform: rotate(0deg); }}
          100% {{ transform: rotate(360deg); }}
      }}
  </style>
  <script>
    // Variables for debouncing reloads.
    let successCount = 0;
    const requiredSuccessCount = 2; // Number of successful checks needed before final revalidation.

    // Perform a final check immediately before redirecting.
    function finalCheckAndRedirect() {{
      fetch(window.location.href, {{ method: 'HEAD', cache: 'no-store' }})
        .then(function(response) {{
          // In this context, any response (even a 503) is considered a success.
          if (response) {{
            window.location.href = '/';
          }} else {{
            // Should never happen because a valid Response object is always returned.
            console.error(""Final check did not return a response."");
            successCount = 0;
          }}
        }})
        .catch(function(error) {{
          console.error(""Final check error:"", error);
          // Reset the counter if the final check fails.
          successCount = 0;
        }});
    }}

    // Check the server status by issuing a HEAD request.
    function checkServerStatus() {{
      fetch(window.location.href, {{ method: 'HEAD', cache: 'no-store' }})
        .then(function(response) {{
          // Any returned response is counted as a success—even if the status is not 200.
          successCount++;
          console.log(""Successful check count:"", successCount);
          if (successCount >= requiredSuccessCount) {{
            finalCheckAndRedirect();
          }}
        }})
        .catch(function(error) {{
          console.error(""Error reaching server, resetting counter:"", error);
          // Reset counter on network errors.
          successCount = 0;
        }});
    }}

    // Poll the server every 5 seconds.
    setInterval(checkServerStatus, 5000);
  </script>
</head>
<body>
  <div class=""container"">
      <h1>cyraNex Upgrade</h1>
      <div class=""loader""></div>
      <p id=""upgrade-message"">{message}</p>
      <p id=""upgrade-status"">Upgrade to the new version is in progress. This page will refresh automatically when complete.</p>
  </div>
</body>
</html>
                
                ";
        }
    }

}
