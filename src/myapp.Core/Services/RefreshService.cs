/*
 * Keeps a user's access token fresh in the background. Start arms a timer from the token's
 * expires_in; each tick posts the session id and refresh token to the refresh endpoint with the
 * current access token as bearer. A 200 reply replaces the token on the shared ChaosUser, any
 * other status raises Refused, and exceptions are swallowed. Stop disposes the timer, and the
 * interval is computed only once at Start.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalveZo.Licensing.DotNet.Models;
using Newtonsoft.Json;

namespace RalveZo.Licensing.DotNet.Services
{
    public class RefreshService
    {
        private readonly string baseUri;
        private ChaosUser currentUser;
        private Timer timer;

        /// <summary>Raised when the server refuses the refresh: the session is no longer valid.</summary>
        public event System.Action Refused;

        public RefreshService(string baseUri, ChaosUser user)
        {
            this.baseUri = baseUri;
            this.currentUser = user;
        }

        public void Start()
        {
            // Fires one minute before expiry: expires_in 3600 gives a 59-minute delay, and
            // anything of 60 seconds or less clamps to zero.
            var delay = System.TimeSpan.FromSeconds(currentUser.token.expires_in) - System.TimeSpan.FromMinutes(1);
            if (delay < System.TimeSpan.Zero)
            {
                delay = System.TimeSpan.Zero;
            }

            // The delay also serves as the period, so ticks repeat at that interval; with a zero
            // delay, Timer invokes the callback once and never repeats. The callback's task is not
            // awaited by the timer.
            timer = new Timer(async state => { await RefreshTokenAsync(); }, null, delay, delay);
        }

        public void Stop()
        {
            timer?.Dispose();
        }

        private async Task<bool> RefreshTokenAsync()
        {
            var httpClient = new HttpClient();

            try
            {
                // The null-conditional guards only currentUser; a null token or session still
                // throws, and the catch turns that into false.
                var accessToken = currentUser?.token.access_token;
                var content = new StringContent(JsonConvert.SerializeObject(new { session_id = currentUser?.session.session_id, refresh_token = currentUser?.token.refresh_token }),
                    Encoding.UTF8, "application/json");

                var request = new HttpRequestMessage(HttpMethod.Post, baseUri + "/api/v2/auth/refresh");
                request.Content = content;
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                var response = await httpClient.SendAsync(request);
                // Only 200 counts as success, so any other status, including other 2xx codes,
                // raises Refused.
                var resp_success = response.StatusCode == System.Net.HttpStatusCode.OK;
                var responseText = await response.Content.ReadAsStringAsync();

                if (resp_success)
                {
                    var responseData = JsonConvert.DeserializeObject<ChaosAuthToken>(responseText);

                    if (currentUser != null)
                    {
                        currentUser.token = responseData;
                        return true;
                    }
                }
                else
                {
                    // Refused is raised on a timer thread, so handlers that touch UI must marshal
                    // back themselves.
                    Refused?.Invoke();
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                httpClient.Dispose();
            }

            // Reached when a successful reply arrives but currentUser is null, or after Refused
            // was raised.
            return false;
        }
    }
}
