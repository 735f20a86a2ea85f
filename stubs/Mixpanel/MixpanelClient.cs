// Stand-in for the Mixpanel analytics client (its service is not rebuilt here), written for this
// project from the calls in SyviMex.Maproom.Analytics.MixPanel. It sends nothing over the
// network: it builds each message from the token and the object's properties, batches at most
// 50 messages a request, and keeps every message it accepts in Received for the caller to read.
// Not the real library.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Mixpanel
{
    public class MixpanelMessage
    {
        /// <summary>"track" for an event, "engage" for a profile update.</summary>
        public string Kind { get; set; }
        public string Event { get; set; }
        public string Token { get; set; }
        public object DistinctId { get; set; }
        public Dictionary<string, object> Properties { get; set; }

        /// <summary>A message is sent only with a token and a distinct_id.</summary>
        public bool IsValid => !string.IsNullOrEmpty(Token) && !string.IsNullOrEmpty(DistinctId?.ToString());

        public override string ToString()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }

    public class SendResult
    {
        public bool Success { get; set; }
        public List<List<MixpanelMessage>> SentBatches { get; } = new List<List<MixpanelMessage>>();
        public List<List<MixpanelMessage>> FailedBatches { get; } = new List<List<MixpanelMessage>>();
    }

    public interface IMixpanelClient
    {
        Task<bool> TrackAsync(string @event, object properties);
        Task<bool> PeopleSetAsync(object distinctId, object properties);
        MixpanelMessage GetPeopleSetMessage(object properties);
        IList<string> SendTest(IEnumerable<MixpanelMessage> messages);
        SendResult Send(IEnumerable<MixpanelMessage> messages);
    }

    public class MixpanelClient : IMixpanelClient
    {
        public const int MaxBatchSize = 50;

        /// <summary>Every message this stand-in accepted, oldest first.</summary>
        public static readonly List<MixpanelMessage> Received = new List<MixpanelMessage>();

        private readonly string token;

        public MixpanelClient(string token)
        {
            this.token = token;
        }

        public Task<bool> TrackAsync(string @event, object properties)
        {
            MixpanelMessage message = Build("track", properties);
            message.Event = @event;
            return Task.FromResult(Accept(message));
        }

        public Task<bool> PeopleSetAsync(object distinctId, object properties)
        {
            MixpanelMessage message = GetPeopleSetMessage(properties);
            message.DistinctId = distinctId;
            return Task.FromResult(Accept(message));
        }

        public MixpanelMessage GetPeopleSetMessage(object properties)
        {
            return Build("engage", properties);
        }

        /// <summary>The batches Send would make, each as the text of its messages.</summary>
        public IList<string> SendTest(IEnumerable<MixpanelMessage> messages)
        {
            return Batches(messages).Select(b => new JavaScriptSerializer().Serialize(b)).ToList();
        }

        /// <summary>A batch fails when any of its messages lacks a token or a distinct_id.</summary>
        public SendResult Send(IEnumerable<MixpanelMessage> messages)
        {
            var result = new SendResult();
            foreach (List<MixpanelMessage> batch in Batches(messages))
            {
                if (batch.All(m => m.IsValid))
                {
                    batch.ForEach(m => Accept(m));
                    result.SentBatches.Add(batch);
                }
                else result.FailedBatches.Add(batch);
            }
            result.Success = result.FailedBatches.Count == 0;
            return result;
        }

        private MixpanelMessage Build(string kind, object properties)
        {
            Dictionary<string, object> values = properties.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(properties));
            values.TryGetValue("distinct_id", out object distinctId);
            values.Remove("distinct_id");
            return new MixpanelMessage { Kind = kind, Token = token, DistinctId = distinctId, Properties = values };
        }

        private static bool Accept(MixpanelMessage message)
        {
            if (!message.IsValid) return false;
            lock (Received) Received.Add(message);
            return true;
        }

        private static List<List<MixpanelMessage>> Batches(IEnumerable<MixpanelMessage> messages)
        {
            List<MixpanelMessage> all = messages.ToList();
            var batches = new List<List<MixpanelMessage>>();
            for (int i = 0; i < all.Count; i += MaxBatchSize)
                batches.Add(all.Skip(i).Take(MaxBatchSize).ToList());
            return batches;
        }
    }
}
