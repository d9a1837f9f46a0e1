// Stand-in for the host (nopCommerce): admin notifications, kept in TempData under "NopNotifications" (a JSON list of NotifyData) so they survive a redirect. Not the real host.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Newtonsoft.Json;

namespace Nop.Services.Messages
{
    public enum NotifyType
    {
        Success,
        Error,
        Warning
    }

    public class NotifyData
    {
        public NotifyType Type { get; set; }
        public string Message { get; set; }
        public bool Encode { get; set; }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void WarningNotification(string message, bool encode = true);
        /// <summary>
        /// The host's notification service also offers an error notification that takes an
        /// exception and can log it. This stub has only these message forms.
        /// </summary>
        void ErrorNotification(string message, bool encode = true);
    }

    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "NopNotifications";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        private void Notify(NotifyType type, string message, bool encode)
        {
            var tempData = _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);
            var messages = tempData.TryGetValue(TempDataKey, out var stored) && stored is string json
                ? JsonConvert.DeserializeObject<List<NotifyData>>(json)
                : new List<NotifyData>();
            messages.Add(new NotifyData { Type = type, Message = message, Encode = encode });
            tempData[TempDataKey] = JsonConvert.SerializeObject(messages);
        }

        public void SuccessNotification(string message, bool encode = true) => Notify(NotifyType.Success, message, encode);

        public void WarningNotification(string message, bool encode = true) => Notify(NotifyType.Warning, message, encode);

        public void ErrorNotification(string message, bool encode = true) => Notify(NotifyType.Error, message, encode);
    }
}
