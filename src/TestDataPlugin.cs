/*
 * Decides whether this nopCommerce plugin runs as registered, in trial, in development or
 * unlicensed, and reports that state as a status, store URL, trial end date, messages and a debug
 * trace. A refresh checks the configured serial number against each store URL and then the request
 * host. A registered serial also needs an RSA-signed proof, read from a local license file or
 * fetched from the validation server and saved there. Unlicensed paths fall back to a trial clock
 * kept as an encoded setting. Refresh results go into static fields under a one-slot semaphore, so
 * every instance in the process reuses one result until a trial renewal clears it.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Core.Http;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using Nop.Services.Localization;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.BrotliCompression
{
    /// <summary>
    /// Holds per-call state in instance fields and shares the last refresh result through static
    /// fields, so one instance should not be used from several threads at once.
    /// </summary>
    public class TestDataPlugin
    {
        
        /// <summary>
        /// Body posted to the server's "Validate" endpoint when no usable local proof exists.
        /// </summary>
        public class ValidationRequest
        {
            public string ProductSysName { get; set; } = string.Empty;
            public string StoreUrl { get; set; } = string.Empty;
            public string SerialNumber { get; set; } = string.Empty;
        }

        
        /// <summary>
        /// Success body of the "Validate" endpoint; its other fields are used only when Success is
        /// true.
        /// </summary>
        public class ValidationResponse
        {
            /// <summary>
            /// Base64 RSA signature that ValidateSignature decodes.
            /// </summary>
            public string Signature { get; set; } = string.Empty;

            /// <summary>
            /// PEM-encoded RSA public key imported by ValidateSignature to check Signature.
            /// </summary>
            public string PublicKey { get; set; } = string.Empty;
            /// <summary>
            /// Part of the signed payload, so it must survive the JSON round trip through the
            /// license file unchanged.
            /// </summary>
            public DateTime Timestamp { get; set; }

            public bool Success { get; set; }
        }

        /// <summary>
        /// Shape read from a non-success "Validate" response; only Error is shown to the user.
        /// </summary>
        public class ValidationError
        {
            public bool Success { get; set; }
            public string Error { get; set; } = string.Empty;
        }

        /// <summary>
        /// Contents of the local license file, written indented by GetProofAsync and read back on
        /// later refreshes.
        /// </summary>
        public class ProofFile
        {
            public string Signature { get; set; } = string.Empty;

            public string PublicKey { get; set; } = string.Empty;
            public DateTime Timestamp { get; set; }
        }

        /// <summary>
        /// Body posted to "RenewTrialPeriod"; TrialStartEncoded carries the stored trial setting as
        /// it is, in FormatTimestamp's encoding.
        /// </summary>
        public class RenewTrialRequest
        {
            public string ProductSysName { get; set; } = string.Empty;
            public string StoreUrl { get; set; } = string.Empty;
            public string TrialStartEncoded { get; set; } = string.Empty;
        }

        /// <summary>
        /// Read from both success and error bodies of "RenewTrialPeriod"; a non-empty
        /// TrialStartEncoded replaces the stored trial setting.
        /// </summary>
        public class RenewTrialResponse
        {
            public bool Success { get; set; }
            public string Error { get; set; } = string.Empty;
            public string TrialStartEncoded { get; set; } = string.Empty;
        }

        /// <summary>
        /// XOR mask applied to tick counts by FormatTimestamp and removed by ParseTimestamp;
        /// changing it makes stored trial values decode to other dates or to null, and null starts
        /// a new trial.
        /// </summary>
        private const long TimestampMask = 5726579554595806591L;

        /// <summary>
        /// Trial length counted from the first recorded run.
        /// </summary>
        private const int TrialPeriodDays = 30;

        private readonly INopFileProvider _fileProvider;
        private readonly ISettingService _settingService;
        private readonly IStoreService _storeService;
        private readonly IWebHelper _webHelper;
        private readonly ILocalizationService _localizationService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// Per-instance results of the last refresh; null _status means this instance has not
        /// loaded a status yet.
        /// </summary>
        private LicenseStatus? _status;
        private string? _storeUrl;
        /// <summary>
        /// Messages from the last refresh, renewal or delete, cleared at the start of each and
        /// exposed live by GetErrors.
        /// </summary>
        private IList<string> _messages;
        /// <summary>
        /// Replaced by a fresh builder at the start of each refresh and each renewal, so GetDebug
        /// only shows the latest run.
        /// </summary>
        private StringBuilder _debug;
        /// <summary>
        /// Set only on paths that consult the trial clock; a fully registered store leaves it null.
        /// </summary>
        private DateTime? _trialPeriodEnd;

        /// <summary>
        /// Dependencies are stored as given; the two collections start empty so HasErrors and
        /// GetDebug work before any refresh.
        /// </summary>
        public TestDataPlugin(ISettingService settingService, IStoreService storeService, IWebHelper webHelper, ILocalizationService localizationService, INopFileProvider fileProvider, IHttpClientFactory httpClientFactory, ILogger logger)
        {
            _settingService = settingService;
            _storeService = storeService;
            _webHelper = webHelper;
            _localizationService = localizationService;
            _fileProvider = fileProvider;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _messages = new List<string>();
            _debug = new StringBuilder();
        }

        /// <summary>
        /// Resolves each dependency from the global engine container, so it can only run after the
        /// container is built.
        /// </summary>
        [Obsolete("Use the DI constructor; kept for plugins without a NopStartup registration")]
        public TestDataPlugin()
            : this(
                EngineContext.Current.Resolve<ISettingService>(),
                EngineContext.Current.Resolve<IStoreService>(),
                EngineContext.Current.Resolve<IWebHelper>(),
                EngineContext.Current.Resolve<ILocalizationService>(),
                EngineContext.Current.Resolve<INopFileProvider>(),
                EngineContext.Current.Resolve<IHttpClientFactory>(),
                EngineContext.Current.Resolve<ILogger>())
        {
        }

        
        /// <summary>
        /// Process-wide copies of the last successful refresh, read without the lock for speed and
        /// written only by RefreshRegisterAsync(bool) inside it.
        /// </summary>
        private static LicenseStatus? _cachedStatus;
        
        private static string? _cachedStoreUrl;
        
        private static DateTime? _cachedTrialEnd;
        
        /// <summary>
        /// Single-slot gate so only one refresh runs at a time across all instances; waiters
        /// re-read the cache after entering.
        /// </summary>
        private static readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);

        
        /// <summary>
        /// Base address; endpoint names are appended directly, so it must end with a path
        /// separator.
        /// </summary>
        private readonly string _validationUrl = PluginDefaults.ValidationServer;
        
        /// <summary>
        /// File name built from a UTF-8 byte array; GetLicensePath joins it to PluginLog.Folder.
        /// </summary>
        private readonly string _licenseFileName = Encoding.UTF8.GetString(
		    new byte[] { 101, 81, 83, 90, 72, 72, 53, 89, 76, 88, 76, 104, 121, 72, 48, 65, 105, 52, 65, 84, 72, 68, 68, 68, 105, 107, 71, 82, 85, 88, 111, 68, 76, 81, 46, 116, 120, 116 }
		);

        
        /// <summary>
        /// Rebuilds the signed payload as the given string, PluginLog.Salt and the proof timestamp,
        /// then verifies the signature over it with SHA-256 and PKCS#1 v1.5 padding;
        /// RefreshRegisterAsync(bool) passes the serial number here.
        /// </summary>
        private bool ValidateSignature(ProofFile proof, string productUrl)
        {
            try
            {
                // The custom format copies T and Z literally and converts nothing, so the text
                // must match the signer's byte for byte; the invariant culture keeps digits and
                // separators fixed.
                string payload = productUrl + PluginLog.Salt + proof.Timestamp.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                using RSA publicRsa = RSA.Create();
                // Malformed PEM, bad Base64 or any other failure throws and lands in the catch, so
                // every fault is reported as false plus a message.
                publicRsa.ImportFromPem(proof.PublicKey);

                byte[] signatureBytes = Convert.FromBase64String(proof.Signature);
                byte[] payloadBytes = Encoding.UTF8.GetBytes(payload);

                return publicRsa.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (Exception ex)
            {
                _messages.Add("Validation exception: " + ex.Message);
                return false;
            }
        }

        
        private string NormalizeUrl(string url)
        {
            // Blank input maps to "localhost", as does anything that ends up empty below.
            if (string.IsNullOrWhiteSpace(url))
                return "localhost";

            url = url.Trim().ToLower();
            if (url.StartsWith("/"))
                url = url.Substring(1);

            // Replace removes the scheme anywhere in the string, not only at the start.
            url = url.Replace("http://", "").Replace("https://", "");
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);

            if (url.StartsWith("www."))
                url = url.Substring(4, url.Length - 4);
            if (url.StartsWith("ww2."))
                url = url.Substring(4, url.Length - 4);
            if (url.StartsWith("web."))
                url = url.Substring(4, url.Length - 4);
            if (url != "localhost" && url.StartsWith("shop."))
                url = url.Substring(5, url.Length - 5);
            if (url.StartsWith("staging."))
                url = url.Substring(8, url.Length - 8);

            // The port is cut before the path, so a colon inside the path also truncates there.
            if (url.Contains(":"))
                url = url.Substring(0, url.IndexOf(":"));
            if (url.Contains("/"))
                url = url.Substring(0, url.IndexOf("/"));

            if (string.IsNullOrEmpty(url))
                url = "localhost";

            return url.Trim();
        }

        
        /// <summary>
        /// Builds a digit string as long as source: each character is XORed with the key character
        /// at the same index, or with 70 once the key runs out, and only the last decimal digit is
        /// kept. For example 'a'(97) ^ 'M'(77) = 44 gives '4', and past the key 'a' ^ 70 = 39 gives
        /// '9'.
        /// </summary>
        private string XorString(char[] source, char[] key)
        {
            StringBuilder result = new StringBuilder();
            for (short i = 0; i < source.Length; i++)
            {
                string digits;
                if (i < key.Length)
                    digits = (source[i] ^ key[i]).ToString();
                else
                    digits = (source[i] ^ 70).ToString();

                // Keeping one digit means any non-digit character in a serial can never match.
                result.Append(digits.Last());
            }
            return result.ToString();
        }

        
        /// <summary>
        /// A serial matches when the encoded store URL equals it under either of two keys: the
        /// version month joined to PluginLog.SystemName2 or to PluginLog.SystemName2All;
        /// versionMonth is empty for serials without a version date.
        /// </summary>
        private bool ValidateDecryptedString(char[] storeUrl, string serialNumber, string versionMonth)
        {
            if (XorString(storeUrl, (versionMonth + PluginLog.SystemName2).ToCharArray()).Equals(serialNumber, StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (XorString(storeUrl, (versionMonth + PluginLog.SystemName2All).ToCharArray()).Equals(serialNumber, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        
        /// <summary>
        /// Clears earlier messages first, so after a delete the message list shows only a failure
        /// to delete.
        /// </summary>
        private void DeleteLicenseFile()
        {
            _messages.Clear();
            string path = GetLicensePath();
            try
            {
                if (_fileProvider.FileExists(path))
                    _fileProvider.DeleteFile(path);
            }
            catch (Exception ex)
            {
                _messages.Add("Cannot delete license file " + path + ": " + ex.Message);
            }
        }

        
        /// <summary>
        /// The file provider maps the relative folder and name to a physical path.
        /// </summary>
        private string GetLicensePath()
        {
            return _fileProvider.MapPath(PluginLog.Folder + _licenseFileName);
        }

        /// <summary>
        /// Returns the proof and whether it came from the local file; a missing or unreadable file
        /// falls through to the server, and a server success is saved to the file but reported as
        /// not from file.
        /// </summary>
        private async Task<(ProofFile? proof, bool fromFile)> GetProofAsync(string serialnumber, int timeoutSeconds)
        {
            string licensepath = GetLicensePath();
            _debug.AppendLine($"License path={licensepath}");

            if (_fileProvider.FileExists(licensepath))
            {

                _debug.AppendLine($"License file exists");
                try
                {
                    string json = await _fileProvider.ReadAllTextAsync(licensepath, Encoding.UTF8);
                    // A file whose JSON deserializes to null returns (null, true) here without
                    // contacting the server.
                    return (JsonConvert.DeserializeObject<ProofFile>(json), true);
                }
                catch (Exception exc)
                {
                    _debug.AppendLine($"Load license exception:{exc.Message}");

                    _messages.Add($"Invalid license file: {licensepath}: {exc.Message}");
                }
            }
            // Reached when there is no file or when reading or deserializing it threw.
            _debug.AppendLine($"No valid local file");

            try
            {
                HttpClient client = _httpClientFactory.CreateClient(NopHttpDefaults.DefaultHttpClient);
                // Timeout is set on the client from the factory for this call only: 5 seconds on
                // background refreshes, 15 when admin-initiated.
                client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
                var request = new ValidationRequest
                {
                    SerialNumber = serialnumber,
                    StoreUrl = _storeUrl,
                    ProductSysName = PluginLog.SystemName2
                };

                string json = JsonConvert.SerializeObject(request);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                _debug.AppendLine($"Request to: {_validationUrl}");
                _debug.AppendLine($"Request body: {json}");

                // "Validate" is appended to the base URL with no separator added.
                HttpResponseMessage response = await client.PostAsync(_validationUrl + "Validate", content);

                _debug.AppendLine($"Response status: {response.IsSuccessStatusCode}");

                if (response.IsSuccessStatusCode == false)
                {
                    string error = await response.Content.ReadAsStringAsync();
                    _debug.AppendLine($"Response error: {error}");
                    // The error body is parsed as ValidationError; a body that is not that JSON
                    // throws and ends in the outer catch as a connecting error.
                    ValidationError? r = JsonConvert.DeserializeObject<ValidationError>(error);

                    _messages.Add($"Server returned {response.StatusCode}: {r?.Error}");


                    return (null, false);
                }

                string responseString = await response.Content.ReadAsStringAsync();
                _debug.AppendLine($"Response body: {responseString}");

                ValidationResponse result = JsonConvert.DeserializeObject<ValidationResponse>(responseString);

                // A 2xx reply that is not JSON with Success true is treated as a failure and the
                // raw body is kept as the message.
                if (result?.Success != true)
                {
                    _debug.AppendLine($"Response error");
                    _messages.Add($"Server returned {responseString}");
                    return (null, false);
                }

                ProofFile newdata = new ProofFile();
                newdata.Signature = result.Signature;
                newdata.PublicKey = result.PublicKey;
                newdata.Timestamp = result.Timestamp;
                string jsonData = JsonConvert.SerializeObject(newdata, Formatting.Indented);
                // The proof is saved before its signature is checked; RefreshRegisterAsync(bool)
                // deletes and refetches it when the check fails on a retry path.
                await _fileProvider.WriteAllTextAsync(licensepath, jsonData, Encoding.UTF8);
                _debug.AppendLine($"Save License to:{jsonData}");

                return (newdata, false);
            }
            catch (Exception ex)
            {
                _debug.AppendLine($"Exception:{ex.Message}");
                _messages.Add($"Connecting error: {ex.Message}");
                return (null, false);
            }
        }

        
        /// <summary>
        /// Encodes a time as Base64 of its ticks XORed with TimestampMask, stored as eight bytes in
        /// machine byte order by BitConverter.
        /// </summary>
        private string FormatTimestamp(DateTime time)
        {
             return Convert.ToBase64String(BitConverter.GetBytes(time.Ticks ^ TimestampMask));
        }

        
        /// <summary>
        /// Reverses FormatTimestamp; empty input, bad Base64, fewer than eight bytes or
        /// out-of-range ticks give null, and the result has Unspecified kind.
        /// </summary>
        private DateTime? ParseTimestamp(string input)
        {
            if (string.IsNullOrEmpty(input))
                return null;

            try
            {
                byte[] bytes = Convert.FromBase64String(input);
                long ticks = BitConverter.ToInt64(bytes, 0);
                return new DateTime(ticks ^ TimestampMask);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Setting key is PluginLog.SystemName3 with all dots removed.
        /// </summary>
        private string GetTrialKeySetting()
        {
            return PluginLog.SystemName3.Replace(".", "");
        }

        
        /// <summary>
        /// Reads the stored first-run time, recording now if none is readable, and sets the trial
        /// end 30 days later. For example 31 days after first run the status becomes TrialExpired,
        /// while after 10 days the status set by the caller stays unchanged.
        /// </summary>
        private async Task RefreshTrialPeriodEndAsync()
        {
            string key = GetTrialKeySetting();
            string value = await _settingService.GetSettingByKeyAsync<string>(key);
            DateTime? storedFirstRun = ParseTimestamp(value);

            // An unreadable existing value is also treated as missing and a new setting is
            // inserted with the current time.
            if (storedFirstRun == null)
            {
                storedFirstRun = DateTime.UtcNow;

                await _settingService.InsertSettingAsync(new Nop.Core.Domain.Configuration.Setting
                {
                    Name = key,
                    StoreId = 0,
                    Value = FormatTimestamp(storedFirstRun.Value)
                }, true);
            }

            double daysFirstRun = (DateTime.UtcNow - storedFirstRun.Value).TotalDays;
            _trialPeriodEnd = storedFirstRun.Value.AddDays(TrialPeriodDays);

            if (daysFirstRun > TrialPeriodDays)
                _status = LicenseStatus.TrialExpired;
        }

        
        /// <summary>
        /// Looks in the instance fields, then in the static cache without locking, then re-checks
        /// the cache inside the lock before running a background refresh; the second check stops
        /// waiters from repeating a refresh that just finished.
        /// </summary>
        public async Task<LicenseStatus> GetLicenseStatusAsync()
        {
            if (_status != null)
                return (LicenseStatus)_status;

            LicenseStatus? cached = _cachedStatus;
            if (cached != null)
            {
                _status = cached;
                _storeUrl = _cachedStoreUrl;
                _trialPeriodEnd = _cachedTrialEnd;
                return (LicenseStatus)cached;
            }

            await _refreshLock.WaitAsync();
            try
            {
                cached = _cachedStatus;
                if (cached != null)
                {
                    _status = cached;
                    _storeUrl = _cachedStoreUrl;
                    _trialPeriodEnd = _cachedTrialEnd;
                    return (LicenseStatus)cached;
                }

                await RefreshRegisterAsync(false);
            }
            finally
            {
                _refreshLock.Release();
            }

            // A refresh that returns normally always leaves _status set; one that throws
            // propagates after releasing the lock.
            return _status.GetValueOrDefault();
        }

        
        /// <summary>
        /// Uses the same layered lookup as GetLicenseStatusAsync but keyed on the store URL; a
        /// blank instance URL does not count as loaded.
        /// </summary>
        public async Task<string> GetStoreUrlAsync()
        {
            if (!string.IsNullOrWhiteSpace(_storeUrl))
                return _storeUrl;

            string? cached = _cachedStoreUrl;
            if (cached != null)
            {
                _storeUrl = cached;
                _status = _cachedStatus;
                _trialPeriodEnd = _cachedTrialEnd;
                return _storeUrl;
            }

            await _refreshLock.WaitAsync();
            try
            {
                cached = _cachedStoreUrl;
                if (cached != null)
                {
                    _storeUrl = cached;
                    _status = _cachedStatus;
                    _trialPeriodEnd = _cachedTrialEnd;
                    return _storeUrl;
                }

                await RefreshRegisterAsync(false);
            }
            finally
            {
                _refreshLock.Release();
            }

            // After a refresh with no serial number this returns "Force_Refresh", the marker set
            // at the start of RefreshRegisterAsync(bool).
            return _storeUrl;
        }

        public bool HasErrors()
        {
            return _messages.Any();
        }

        /// <summary>
        /// Returns the live list, so later operations change what the caller holds.
        /// </summary>
        public IList<string> GetErrors()
        {
            return _messages;
        }

        
        public string GetDebug()
        {
            return _debug.ToString();
        }

        
        /// <summary>
        /// Returns an empty string when no trial end was computed, otherwise the date as
        /// yyyy-MM-dd.
        /// </summary>
        public string GetTrialPeriodEnd()
        {
            if (_trialPeriodEnd == null)
                return String.Empty;

            return ((DateTime)_trialPeriodEnd).ToString("yyyy-MM-dd");
        }

        
        /// <summary>
        /// Resets all instance state, then goes to the trial clock for a blank serial, to a status
        /// from ValidateSerialNumberAsync, and for registered serials to a proof check. Must run
        /// while holding _refreshLock because it writes the static cache.
        /// </summary>
        private async Task RefreshRegisterAsync(bool adminInitiated = false)
        {
            bool failed = false;
            _debug = new StringBuilder();
            _status = LicenseStatus.Unregistered;
            _trialPeriodEnd = null;
            // Marker URL that stays in place when no serial check runs.
            _storeUrl = "Force_Refresh";
            _messages.Clear();

            try
            {
                string serialnumber = (await _settingService.LoadSettingAsync<BrotliCompressionSettings>()).SerialNumber;
                _debug.AppendLine($"LicenseRefresh():  Actual sName.Store.Url :{serialnumber} ");

                if (string.IsNullOrWhiteSpace(serialnumber))
                {
                    await RefreshTrialPeriodEndAsync();
                    return;
                }

                serialnumber = serialnumber.Trim();
                // ValidateSerialNumberAsync also sets _storeUrl to the URL it matched or last
                // tried.
                _status = await ValidateSerialNumberAsync(serialnumber);
                _debug.AppendLine("Serial number checked");
                _debug.AppendLine($"Store Status:: {_status.ToString()}");
                _debug.AppendLine($"Store URL: {_storeUrl}");
                if (_status != LicenseStatus.Registered && _storeUrl.StartsWith("http://localhost"))
                {
                    _status = LicenseStatus.Development;
                    _debug.AppendLine($"Development  Store:");
                    return;
                }

                // Unregistered, expired or bad serials still get a trial end and may become
                // TrialExpired.
                if (_status != LicenseStatus.Registered)
                {
                    await RefreshTrialPeriodEndAsync();
                    return;
                }

                _debug.AppendLine($"Store have license: Check key...");


                // Admin runs wait longer for the server than background refreshes.
                int timeoutseconds = adminInitiated ? 15 : 5;   

                (ProofFile? proof, bool fromFile) = await GetProofAsync(serialnumber, timeoutseconds);
                if (proof == null)
                {
                    _debug.AppendLine($"Proof is null");
                    _status = LicenseStatus.BadProof;
                    await RefreshTrialPeriodEndAsync();
                    return;
                }

                // The serial number, not the store URL, is the first part of the signed payload.
                bool ok = ValidateSignature(proof, serialnumber);
                _debug.AppendLine($"Proof is {ok}");
                if (!ok)
                {
                    // A bad signature is retried once only when the proof came from the file or
                    // the run is admin-initiated; a freshly fetched proof on a background run
                    // fails at once.
                    if (fromFile || adminInitiated)
                    {
                        _debug.AppendLine($"Old Key...");

                        // Deleting the file makes the next GetProofAsync go to the server; it also
                        // clears earlier messages.
                        DeleteLicenseFile();
                        (proof, fromFile) = await GetProofAsync(serialnumber, timeoutseconds);

                        if (proof == null)
                        {
                            _debug.AppendLine($"Proof is null");
                            _status = LicenseStatus.BadProof;
                            await RefreshTrialPeriodEndAsync();
                            return;
                        }

                        ok = ValidateSignature(proof, serialnumber);
                        _debug.AppendLine($"Proof is {ok}");
                    }

                    if (!ok)
                    {
                        _status = LicenseStatus.BadProof;
                        await RefreshTrialPeriodEndAsync();
                        _messages.Add("Invalid signature");
                        return;
                    }
                }

                // Reached only when the first or the retried signature check succeeded.
                _status = LicenseStatus.Registered;
                _debug.AppendLine($"Status:: {_status.ToString()}");
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                // The cache is written on every normal exit, including the early returns, but
                // never after an exception, so a failed refresh is retried by the next caller.
                if (!failed)
                {
                    _cachedStatus = _status;
                    _cachedStoreUrl = _storeUrl;
                    _cachedTrialEnd = _trialPeriodEnd;

                    // Logging failures are swallowed so they cannot undo the cached result.
                    if (_status == LicenseStatus.Expired || _status == LicenseStatus.TrialExpired)
                    {
                        try
                        {
                            await _logger.WarningAsync(PluginDefaults.AdvertiseMessage + PluginLog.SystemName + ": ");
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Admin entry point: takes the lock and always runs a full refresh with the longer timeout
        /// and the file-retry path, even when a cached result exists; calls with no argument
        /// resolve to this overload.
        /// </summary>
        public async Task RefreshRegisterAsync()
        {
            await _refreshLock.WaitAsync();
            try
            {
                await RefreshRegisterAsync(true);
            }
            finally
            {
                _refreshLock.Release();
            }
        }

        
        /// <summary>
        /// Returns Registered when the serial matches a store URL or the request host. Serials
        /// starting "S24OR" with an "EN" or "TR" code at indexes 10-11 first have a version date
        /// checked; a failed date check sets a status that a later URL match can still replace with
        /// Registered.
        /// </summary>
        private async Task<LicenseStatus> ValidateSerialNumberAsync(string serialnumber)
        {
            _debug.AppendLine($"ValidateSerialNumberAsync");
            string serial = serialnumber.Trim();

            string status = "";
            string versionMonth = "";
            LicenseStatus result = LicenseStatus.Unregistered;

            var allStores = await _storeService.GetAllStoresAsync();
            if (serial.StartsWith("S24OR") && serial.Length >= 12)
            {
                status = serial.Substring(10, 2);
                if (status.Equals("EN") || status.Equals("TR"))
                {
                    int day, month, year;
                    // Day, month and year are read from fixed positions: two digits at index 2,
                    // two at index 4 and four at index 6.
                    if (!int.TryParse(serial.Substring(2, 2), out day) || !int.TryParse(serial.Substring(4, 2), out month) || !int.TryParse(serial.Substring(6, 4), out year))
                    {
                        _debug.AppendLine($"Invalid release date format");
                        _messages.Add($"Invalid release date format");
                        result = LicenseStatus.BadSerialNumber;
                    }
                    else if (day == 0 || month == 0 || year == 0)
                    {
                        _debug.AppendLine($"Invalid release date format");
                        result = LicenseStatus.BadSerialNumber;
                    }
                    else
                    {
                        // Fixed offsets are subtracted before the date is built; a result that is
                        // not a valid date throws and is reported as an invalid version date.
                        day -= 36;
                        month -= 32;
                        year -= 4136;

                        DateTime? versionDate = null;
                        try
                        {
                            versionDate = new DateTime(year, month, day);
                        }
                        catch
                        {
                            versionDate = null;
                        }
                        if (versionDate == null)
                        {
                            _debug.AppendLine($"Invalid version date format");
                            _messages.Add($"Invalid license version date");
                            result = LicenseStatus.BadSerialNumber;
                        }
                        else
                        {
                            DateTime verdate = (DateTime)versionDate;
                            verdate = verdate.AddYears(1);
                            // The serial is expired when its version date plus one year and two
                            // days is still earlier than PluginLog.NopCommerceReleaseDate.
                            if (verdate.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                            {
                                _debug.AppendLine($"Version not exists for license");
                                result = LicenseStatus.Expired;
                            }
                            else
                            {
                                // A "TR" serial that passes the date check is registered without a
                                // URL match, provided the first store has a non-blank URL, which
                                // is kept without normalizing.
                                if (status.Equals("TR"))
                                {
                                    _debug.AppendLine($"Detect Key for this  nopCommerce !!!!");
                                    result = LicenseStatus.Registered;
                                    Store thisStore = allStores.FirstOrDefault();
                                    if (thisStore != null)
                                    {
                                        _debug.AppendLine($"This Store is - {thisStore.Url}");
                                        if (string.IsNullOrWhiteSpace(thisStore.Url) == false)
                                        {

                                            _storeUrl = thisStore.Url;
                                            return result;
                                        }
                                    }
                                }
                                // For a valid "EN" serial, or a "TR" serial with no usable store
                                // URL, only the part after index 12 is compared, and the English
                                // three-letter month of the version date joins the XOR key.
                                serial = serial.Substring(12);
                                versionMonth = ((DateTime)versionDate).ToString("MMM", new CultureInfo("en-US"));
                            }
                        }
                    }
                }
            }

            _debug.AppendLine($"Checking all stores");
            // Stores with blank URLs are skipped, and the first match stops the loop.
            foreach (Store store in allStores)
            {
                if (string.IsNullOrWhiteSpace(store.Url) == false)
                {
                    _debug.AppendLine($"Check to :{store.Url}");
                    _storeUrl = NormalizeUrl(store.Url);
                    _debug.AppendLine($"NormalizeUrl:{_storeUrl} SerialKey:{serial} version:{versionMonth}");

                    if (ValidateDecryptedString(_storeUrl.ToCharArray(), serial, versionMonth))
                    {
                        _debug.AppendLine($"Decrypt::Key is valid");
                        result = LicenseStatus.Registered;
                        _debug.AppendLine($"PARSING STOP");
                        break;
                    }
                    else
                    {
                        _debug.AppendLine($"Decrypt::Key isnt valid");
                    }
                }
            }

            // The current request host, without port, is the last candidate; if it also fails, any
            // status set by the date checks is returned.
            if (result != LicenseStatus.Registered)
            {
                _debug.AppendLine($"Last chance - host");
                string host = _webHelper.GetStoreHost(false);

                _storeUrl = NormalizeUrl(host);
                if (ValidateDecryptedString(_storeUrl.ToCharArray(), serial, versionMonth))
                {
                    result = LicenseStatus.Registered;
                }
            }
            return result;
        }

        
        /// <summary>
        /// Maps the status to user text: an empty string for Registered, localized resources for
        /// Expired and Unregistered, fixed texts for the others, and the advertise message for any
        /// other value.
        /// </summary>
        public async Task<string> GetMessageAboutLicenceAsync()
        {
            LicenseStatus status = await GetLicenseStatusAsync();

            if (status == LicenseStatus.Registered)
                return "";
            if (status == LicenseStatus.Expired)
                return await _localizationService.GetResourceAsync(PluginDefaults.resNoVersionWithKey);
            if (status == LicenseStatus.Unregistered)
                return await _localizationService.GetResourceAsync(PluginDefaults.resNoRegistered);
            if (status == LicenseStatus.TrialExpired)
                return PluginDefaults.trialnotexists;
            if (status == LicenseStatus.BadSerialNumber)
                return PluginDefaults.badserialnumber;
            if (status == LicenseStatus.BadProof)
                return PluginDefaults.badresultonvalidation;
            if (status == LicenseStatus.Development)
                return PluginDefaults.developstorage;
            if (status == LicenseStatus.ContactToSupport)
                return PluginDefaults.contactsupport;

            return PluginDefaults.AdvertiseMessage;
        }

        
        /// <summary>
        /// Sends the store's normalized URL and the stored trial value to the server, stores any
        /// new encoded trial start it returns, and clears cached status so the next
        /// GetLicenseStatusAsync recomputes. Returns false with a message on any failure.
        /// </summary>
        public async Task<bool> RenewTrialPeriodAsync()
        {
            _debug = new StringBuilder();
            _messages.Clear();
            try
            {
                var allStores = await _storeService.GetAllStoresAsync();
                // Uses the first store's URL, or "localhost" when there is no store or it has no
                // URL.
                string storeurl = NormalizeUrl(allStores.FirstOrDefault()?.Url ?? "");
                _debug.AppendLine($"LicenseRefresh():  Actual sName.Store.Url :{storeurl} ");

                string key = GetTrialKeySetting();
                string value = await _settingService.GetSettingByKeyAsync<string>(key);

                _debug.AppendLine($"Key:{key} value:{value} ");

                HttpClient client = _httpClientFactory.CreateClient(NopHttpDefaults.DefaultHttpClient);
                client.Timeout = TimeSpan.FromSeconds(15);
                var request = new RenewTrialRequest
                {
                    ProductSysName = PluginLog.SystemName2,
                    StoreUrl = storeurl,
                    TrialStartEncoded = value ?? ""
                };

                string json = JsonConvert.SerializeObject(request);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                _debug.AppendLine($"Request RenewTrialPeriod to: {_validationUrl}");
                _debug.AppendLine($"Request body: {json}");

                HttpResponseMessage response = await client.PostAsync(_validationUrl + "RenewTrialPeriod", content);

                _debug.AppendLine($"Response status: {response.IsSuccessStatusCode}");

                // As in GetProofAsync, an error body that is not JSON throws and is reported by
                // the catch below.
                if (response.IsSuccessStatusCode == false)
                {
                    string error = await response.Content.ReadAsStringAsync();
                    _debug.AppendLine($"Response error: {error}");
                    RenewTrialResponse? r = JsonConvert.DeserializeObject<RenewTrialResponse>(error);

                    _messages.Add($"Error: {response.StatusCode}: {r?.Error}");

                    return false;
                }

                string responseString = await response.Content.ReadAsStringAsync();
                _debug.AppendLine($"Response body: {responseString}");

                RenewTrialResponse result = JsonConvert.DeserializeObject<RenewTrialResponse>(responseString);

                if (result?.Success != true)
                {
                    _debug.AppendLine($"Response error");
                    _messages.Add($"Error: {result?.Error ?? responseString}");
                    return false;
                }

                // An empty TrialStartEncoded leaves the stored value unchanged, but the cache is
                // still cleared.
                if (string.IsNullOrEmpty(result.TrialStartEncoded) == false)
                {
                    var existsSetting = await _settingService.GetSettingAsync(key);
                    if (existsSetting != null)
                    {
                        existsSetting.Value = result.TrialStartEncoded!;
                        await _settingService.UpdateSettingAsync(existsSetting);
                        _debug.AppendLine($"Refresh stored TrialStart");
                    }
                    else
                    {
                        await _settingService.InsertSettingAsync(new Nop.Core.Domain.Configuration.Setting
                        {
                            Name = key,
                            StoreId = 0,
                            Value = (result.TrialStartEncoded ?? "")
                        }, true);
                        _debug.AppendLine($"Insert TrialStart");
                    }
                }

                // Only the status is cleared on this instance; its store URL and trial end keep
                // their old values until the next refresh.
                _status = null;
                _cachedStatus = null;
                _cachedStoreUrl = null;
                _cachedTrialEnd = null;

                _debug.AppendLine($"Renew Trial Period: OK");

                return true;
            }
            catch (Exception exc)
            {
                _messages.Add($"Error: {exc.Message}");
                _debug.AppendLine($"Exception: {exc.Message}");
                return false;
            }
        }

        
        /// <summary>
        /// Logs the current license message as a warning, which may trigger a refresh; for a
        /// registered store the logged text is empty.
        /// </summary>
        public async Task WriteToLogAsync()
        {
            string status = await GetMessageAboutLicenceAsync();
            await _logger.WarningAsync(status);
        }
    }
}
