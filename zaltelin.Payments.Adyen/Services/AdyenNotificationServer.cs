/*
 * A small HTTP endpoint that receives terminal display notifications and raises them as
 * AdyenTransactionStatus events. The constructor only registers the prefix. Start opens the
 * listener and runs ListenLoop in the background, which takes requests one at a time.
 * ProcessRequest reads each body, answers 200 and passes the text to ParseDisplayMessage. That
 * method looks for screen text or a ReferenceID and raises OnDisplayMessageReceived. Errors along
 * the way are logged, not thrown.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Services;

public class AdyenNotificationServer
{
    private HttpListener _listener;
    private readonly string _listeningUrl;
    /// <summary>
    /// Raised synchronously on the background listening thread. A handler that throws is caught and
    /// logged as a parser error, and a slow handler delays the next request.
    /// </summary>
    public event Action<AdyenTransactionStatus> OnDisplayMessageReceived;
    private readonly ILogger logger;

    public AdyenNotificationServer(int port, ILogger logger)
    {
        this.logger = logger;
        // The + host accepts any host name on this port, and only paths under /adyen/ reach the
        // listener. On Windows such a binding may be refused without extra rights; that refusal
        // surfaces in Start.
        _listeningUrl = $"http://+:{port}/adyen/";
        _listener = new HttpListener();
        _listener.Prefixes.Add(_listeningUrl);
    }

    public void Start()
    {
        // On an unsupported platform Start only logs and returns, so nothing is ever received and
        // the caller gets no exception.
        if (!HttpListener.IsSupported)
        {
            logger.LogError("System nie obsługuje HttpListenera.");
            return;
        }

        try
        {
            _listener.Start();
            logger.LogInfo($"Serwer powiadomień nasłuchuje na: {_listeningUrl}");
            // Start returns at once while ListenLoop runs on the thread pool. The task is not
            // stored, so nothing can await it.
            Task.Run(async () => await ListenLoop());
        }
        catch (HttpListenerException ex)
        {
            logger.LogError($"Błąd uruchamiania serwera (może brak uprawnień Admina?): {ex.Message}");
        }
    }

    /// <summary>
    /// Close releases the listener, so this instance cannot be started again; build a new server
    /// instead. The wait pending in ListenLoop ends with an exception, which is logged before the
    /// loop sees IsListening as false.
    /// </summary>
    public void Stop()
    {
        _listener.Stop();
        _listener.Close();
    }

    private async Task ListenLoop()
    {
        // Requests are handled strictly one after another: ProcessRequest, including any event
        // handlers, finishes before the next context is awaited.
        while (_listener.IsListening)
        {
            try
            {
                var context = await _listener.GetContextAsync();
                ProcessRequest(context);
            }
            catch (Exception ex)
            {
                logger.LogWarning($"Wystąpił błąd podczas odbierania wiadomości przez server {ex.Message}! Poniżej log: {ex}");
            }
        }
    }

    private void ProcessRequest(HttpListenerContext context)
    {
        try
        {
            string jsonContent;
            using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
            {
                jsonContent = reader.ReadToEnd();
            }

            // The reply is sent before parsing, so the sender gets 200 whatever the body holds. A
            // parsing failure is only logged and never reported back.
            context.Response.StatusCode = 200;
            context.Response.Close();
            // An empty body is acknowledged but otherwise ignored, with no event and no warning.
            if (!String.IsNullOrEmpty(jsonContent))
            {
                ParseDisplayMessage(jsonContent);
            }
        }
        catch (Exception e)
        {
            logger.LogError($"Błąd przetwarzania powiadomienia: {e.Message}! Poniżej log: {e}");
        }
    }

    private void ParseDisplayMessage(string json)
    {
        try
        {
            // Deserializacja uproszczona
            JObject obj = JObject.Parse(json);

            // 1. Szukamy tekstu na ekranie
            var textToken = obj.SelectTokens("$..Text");
            // $..Text matches a Text property at any depth. Any non-blank Text sets the status to
            // UNKNOWN, because the text itself is not passed on. If every Text is blank or there
            // is none, the code falls through to the ReferenceID search. JObject.Parse throws for
            // input that is not a JSON object, and the catch below logs it.
            AdyenTransactionStatus detectedStatus = AdyenTransactionStatus.IDLE;

            // Sprawdzamy czy są jakieś teksty niepuste
            bool foundText = false;
            foreach (var token in textToken)
            {
                if (!String.IsNullOrWhiteSpace(token.ToString()))
                {
                    detectedStatus = AdyenTransactionStatus.UNKNOWN;
                    foundText = true;
                }
            }

            // 2. Jeśli nie ma tekstu, szukamy ReferenceID
            if (!foundText)
            {
                // $..ReferenceID also searches at any depth. If there is more than one match,
                // Newtonsoft's SelectToken throws, and the message is only logged. A found ID is
                // translated; for example, "event=PIN_ENTERED" gives PIN_ENTERED.
                var refId = obj.SelectToken("$..ReferenceID")?.ToString();
                if (refId != null)
                {
                    detectedStatus = TranslateAdyenCode(refId);
                    foundText = true;
                }
            }

            if (foundText)
            {
                OnDisplayMessageReceived?.Invoke(detectedStatus);
            }
            else
            {
                logger.LogWarning($"[Warning]: Nie znaleziono informacji do wyświetlenia. Odebrany JSON:" + json);
            }
        }
        catch (Exception ex)
        {
            logger.LogError($"[BŁĄD PARSERA]: {ex.Message}! Poniżej log: {ex}");
        }
    }

    /// <summary>
    /// Takes the first &amp;-separated part that starts with event= and maps the text after those
    /// six characters, matching case-sensitively. For example, "event=CARD_PRESENTED&amp;value=1"
    /// splits into two parts and returns CARD_PRESENTED. Unlisted, lowercase or padded names give
    /// UNKNOWN, as does a string with no part starting with event=; only the exact "Idle" maps to
    /// IDLE.
    /// </summary>
    private AdyenTransactionStatus TranslateAdyenCode(string refId)
    {
        // ReferenceID to np. "event=CARD_PRESENTED&value=..."
        if (refId.Contains("event="))
        {
            var parts = refId.Split('&');
            foreach (var part in parts)
            {
                if (part.StartsWith("event="))
                {
                    var eventName = part.Substring(6);

                    switch (eventName)
                    {
                        case "TENDER_CREATED": return AdyenTransactionStatus.TENDER_CREATED;
                        case "CARD_INSERTED": return AdyenTransactionStatus.CARD_INSERTED;
                        case "CARD_PRESENTED": return AdyenTransactionStatus.CARD_PRESENTED;
                        case "CARD_SWIPED": return AdyenTransactionStatus.CARD_SWIPED;
                        case "WAIT_FOR_APP_SELECTION": return AdyenTransactionStatus.WAIT_FOR_APP_SELECTION;
                        case "APPLICATION_SELECTED": return AdyenTransactionStatus.APPLICATION_SELECTED;
                        case "ASK_SIGNATURE": return AdyenTransactionStatus.ASK_SIGNATURE;
                        case "CHECK_SIGNATURE": return AdyenTransactionStatus.CHECK_SIGNATURE;
                        case "SIGNATURE_CHECKED": return AdyenTransactionStatus.SIGNATURE_CHECKED;
                        case "WAIT_FOR_PIN": return AdyenTransactionStatus.WAIT_FOR_PIN;
                        case "PIN_ENTERED": return AdyenTransactionStatus.PIN_ENTERED;
                        case "PRINT_RECEIPT": return AdyenTransactionStatus.PRINT_RECEIPT;
                        case "RECEIPT_PRINTED": return AdyenTransactionStatus.RECEIPT_PRINTED;
                        case "CARD_REMOVED": return AdyenTransactionStatus.CARD_REMOVED;
                        case "TENDER_FINAL": return AdyenTransactionStatus.TENDER_FINAL;
                        case "ASK_DCC": return AdyenTransactionStatus.ASK_DCC;
                        case "DCC_ACCEPTED": return AdyenTransactionStatus.DCC_ACCEPTED;
                        case "DCC_REJECTED": return AdyenTransactionStatus.DCC_REJECTED;
                        case "ASK_GRATUITY": return AdyenTransactionStatus.ASK_GRATUITY;
                        case "GRATUITY_ENTERED": return AdyenTransactionStatus.GRATUITY_ENTERED;
                        case "BALANCE_QUERY_STARTED": return AdyenTransactionStatus.BALANCE_QUERY_STARTED;
                        case "BALANCE_QUERY_COMPLETED": return AdyenTransactionStatus.BALANCE_QUERY_COMPLETED;
                        case "LOAD_STARTED": return AdyenTransactionStatus.LOAD_STARTED;
                        case "LOAD_COMPLETED": return AdyenTransactionStatus.LOAD_COMPLETED;
                        case "PROVIDE_CARD_DETAILS": return AdyenTransactionStatus.PROVIDE_CARD_DETAILS;
                        case "CARD_DETAILS_PROVIDED": return AdyenTransactionStatus.CARD_DETAILS_PROVIDED;
                        case "TENDER_QUOTED": return AdyenTransactionStatus.TENDER_QUOTED;
                        case "Idle": return AdyenTransactionStatus.IDLE;
                        default: return AdyenTransactionStatus.UNKNOWN;
                    }
                }
            }
        }
        return AdyenTransactionStatus.UNKNOWN;
    }
}
