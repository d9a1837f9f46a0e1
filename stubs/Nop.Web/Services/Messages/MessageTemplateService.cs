// Stand-in for the host (nopCommerce): message templates, e-mail accounts and the queue of e-mails (stored only, never sent). Not the real host.
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Stores;

namespace Nop.Services.Messages
{
    public interface IMessageTemplateService
    {
        Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null);
        Task InsertMessageTemplateAsync(MessageTemplate messageTemplate);
        Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate);
    }

    public class MessageTemplateService : IMessageTemplateService
    {
        private readonly IRepository<MessageTemplate> _repository;
        private readonly IStoreMappingService _storeMappingService;

        public MessageTemplateService(IRepository<MessageTemplate> repository, IStoreMappingService storeMappingService)
        {
            _repository = repository;
            _storeMappingService = storeMappingService;
        }

        /// <summary>
        /// A blank or empty name is queried as given here; nopCommerce throws ArgumentException for
        /// it.
        /// </summary>
        public async Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null)
        {
            var result = new List<MessageTemplate>();
            foreach (var template in _repository.Table.Where(t => t.Name == messageTemplateName).OrderBy(t => t.Id).ToList())
                if (await _storeMappingService.AuthorizeAsync(template, storeId ?? 0))
                    result.Add(template);
            return result;
        }

        public Task InsertMessageTemplateAsync(MessageTemplate messageTemplate) => _repository.InsertAsync(messageTemplate);

        public Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate) => _repository.DeleteAsync(messageTemplate);
    }

    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
        Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
    }

    public class EmailAccountService : IEmailAccountService
    {
        private readonly IRepository<EmailAccount> _repository;

        public EmailAccountService(IRepository<EmailAccount> repository)
        {
            _repository = repository;
        }

        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => _repository.GetByIdAsync(emailAccountId);

        public Task<IList<EmailAccount>> GetAllEmailAccountsAsync() => Task.FromResult<IList<EmailAccount>>(_repository.Table.OrderBy(a => a.Id).ToList());
    }

    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
        Task UpdateQueuedEmailAsync(QueuedEmail queuedEmail);
        Task<QueuedEmail> GetQueuedEmailByIdAsync(int queuedEmailId);
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        private readonly IRepository<QueuedEmail> _repository;

        public QueuedEmailService(IRepository<QueuedEmail> repository)
        {
            _repository = repository;
        }

        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => _repository.InsertAsync(queuedEmail);

        public Task UpdateQueuedEmailAsync(QueuedEmail queuedEmail) => _repository.UpdateAsync(queuedEmail);

        public Task<QueuedEmail> GetQueuedEmailByIdAsync(int queuedEmailId) => _repository.GetByIdAsync(queuedEmailId);
    }
}
