// Stand-in for the host (nopCommerce): message tokens and the workflow that fills a template and queues the e-mail (nothing is sent). Tokens are written "{Key}" in templates. Not the real host.
using System.Net;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Nop.Services.Messages
{
    public class Token
    {
        public Token(string key, object value, bool neverHtmlEncoded = false)
        {
            Key = key;
            Value = value;
            NeverHtmlEncoded = neverHtmlEncoded;
        }

        public string Key { get; }
        public object Value { get; }
        public bool NeverHtmlEncoded { get; }
    }

    public interface IMessageTokenProvider
    {
        Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount);
        Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer);
    }

    public class MessageTokenProvider : IMessageTokenProvider
    {
        private readonly ICustomerService _customerService;

        public MessageTokenProvider(ICustomerService customerService)
        {
            _customerService = customerService;
        }

        public Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount)
        {
            tokens.Add(new Token("Store.Name", store.Name));
            tokens.Add(new Token("Store.URL", store.Url, true));
            tokens.Add(new Token("Store.Email", emailAccount.Email));
            tokens.Add(new Token("Store.CompanyName", store.CompanyName));
            tokens.Add(new Token("Store.CompanyAddress", store.CompanyAddress));
            tokens.Add(new Token("Store.CompanyPhoneNumber", store.CompanyPhoneNumber));
            return Task.CompletedTask;
        }

        public async Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
        {
            tokens.Add(new Token("Customer.Email", customer.Email));
            tokens.Add(new Token("Customer.Username", customer.Username));
            tokens.Add(new Token("Customer.FullName", await _customerService.GetCustomerFullNameAsync(customer)));
        }
    }

    public interface IWorkflowMessageService
    {
        Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
            string toEmailAddress, string toName);
        Task<IList<int>> SendCustomerWelcomeMessageAsync(Customer customer, int languageId);
    }

    public class WorkflowMessageService : IWorkflowMessageService
    {
        public const string CustomerWelcomeMessage = "Customer.WelcomeMessage";

        private readonly ICustomerService _customerService;
        private readonly IEmailAccountService _emailAccountService;
        private readonly EmailAccountSettings _emailAccountSettings;
        private readonly ILocalizationService _localizationService;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IMessageTokenProvider _messageTokenProvider;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly IStoreService _storeService;

        public WorkflowMessageService(ICustomerService customerService, IEmailAccountService emailAccountService, EmailAccountSettings emailAccountSettings,
            ILocalizationService localizationService, IMessageTemplateService messageTemplateService, IMessageTokenProvider messageTokenProvider,
            IQueuedEmailService queuedEmailService, IStoreService storeService)
        {
            _customerService = customerService;
            _emailAccountService = emailAccountService;
            _emailAccountSettings = emailAccountSettings;
            _localizationService = localizationService;
            _messageTemplateService = messageTemplateService;
            _messageTokenProvider = messageTokenProvider;
            _queuedEmailService = queuedEmailService;
            _storeService = storeService;
        }

        /// <summary>
        /// nopCommerce's tokenizer matches tokens written as %Key%. This stub replaces only the
        /// {Key} form.
        /// </summary>
        private static string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode)
        {
            foreach (var token in tokens)
            {
                var value = token.Value?.ToString() ?? string.Empty;
                template = template.Replace("{" + token.Key + "}", htmlEncode && !token.NeverHtmlEncoded ? WebUtility.HtmlEncode(value) : value);
            }
            return template;
        }

        public async Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
            string toEmailAddress, string toName)
        {
            ArgumentNullException.ThrowIfNull(messageTemplate);
            ArgumentNullException.ThrowIfNull(emailAccount);

            var subject = await _localizationService.GetLocalizedAsync(messageTemplate, t => t.Subject, languageId);
            var body = await _localizationService.GetLocalizedAsync(messageTemplate, t => t.Body, languageId);

            // DelayBeforeSend is always counted in hours here. nopCommerce converts it through the
            // template's DelayPeriod, which can also be days.
            var email = new QueuedEmail
            {
                From = emailAccount.Email,
                FromName = emailAccount.DisplayName,
                To = toEmailAddress,
                ToName = toName,
                Bcc = messageTemplate.BccEmailAddresses,
                Subject = Replace(subject ?? string.Empty, tokens, false),
                Body = Replace(body ?? string.Empty, tokens, true),
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = emailAccount.Id,
                DontSendBeforeDateUtc = messageTemplate.DelayBeforeSend.HasValue ? DateTime.UtcNow.AddHours(messageTemplate.DelayBeforeSend.Value) : null
            };
            await _queuedEmailService.InsertQueuedEmailAsync(email);
            return email.Id;
        }

        public async Task<IList<int>> SendCustomerWelcomeMessageAsync(Customer customer, int languageId)
        {
            ArgumentNullException.ThrowIfNull(customer);

            var store = await _storeService.GetStoreByIdAsync(customer.RegisteredInStoreId)
                ?? (await _storeService.GetAllStoresAsync()).First();
            // If no template named Customer.WelcomeMessage is found, this stub queues a built-in
            // one; nopCommerce queues nothing and returns an empty list when no active template
            // exists. Only the first match is used here, while nopCommerce queues one e-mail for
            // each active template.
            var template = (await _messageTemplateService.GetMessageTemplatesByNameAsync(CustomerWelcomeMessage, store.Id)).FirstOrDefault()
                ?? new MessageTemplate
                {
                    Name = CustomerWelcomeMessage,
                    IsActive = true,
                    Subject = "Welcome to {Store.Name}",
                    Body = "<p>Welcome to {Store.Name}, {Customer.FullName}!</p><p>Your account e-mail is {Customer.Email}.</p>",
                    EmailAccountId = _emailAccountSettings.DefaultEmailAccountId
                };
            if (!template.IsActive)
                return new List<int>();

            var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(template.EmailAccountId)
                ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
            if (emailAccount is null)
                return new List<int>();

            var tokens = new List<Token>();
            await _messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount);
            await _messageTokenProvider.AddCustomerTokensAsync(tokens, customer);

            var toName = await _customerService.GetCustomerFullNameAsync(customer);
            return new List<int> { await SendNotificationAsync(template, emailAccount, languageId, tokens, customer.Email, toName) };
        }
    }
}
