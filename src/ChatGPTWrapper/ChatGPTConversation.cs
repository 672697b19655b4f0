/*
 * Holds a chat history that always begins with one system message and grows with user and
 * assistant turns. Start seeds the history from _initialPrompt and ResetChat replaces it.
 * SendToChatGPT2 adds the user's text and posts the whole history to the chat completions
 * endpoint, and addGPT records the reply actually used as an assistant turn. Answers arrive later
 * through the promise, and the content of each returned choice is appended to options. The small
 * serializable classes give the request and the response their JSON shape, with field names
 * becoming keys.
 */
using System.Collections.Generic;
using UnityEngine;
using Proyecto26;

namespace ChatGPTWrapper
{
    // Keeps the conversation with the chat model and turns each answer into reply suggestions.
    public class ChatGPTConversation : MonoBehaviour
    {
        public string _apiKey;
        public string _model = "gpt-3.5-turbo";
        public string _initialPrompt;
        public List<string> options = new List<string>();

        private List<Message> messages = new List<Message>();

        void Start()
        {
            ResetChat(_initialPrompt);
        }

        public void ResetChat(string initialPrompt)
        {
            messages.Clear();
            messages.Add(new Message("system", initialPrompt));
        }

        public void SendToChatGPT2(string message)
        {
            messages.Add(new Message("user", message));

            RestClient.Post<ChatCompletion>(new RequestHelper
            {
                Uri = "https://api.openai.com/v1/chat/completions",
                Body = new ChatRequest(_model, messages, 3),
                Headers = new Dictionary<string, string> { { "Authorization", "Bearer " + _apiKey } }
            }).Then(response =>
            {
                foreach (Choice choice in response.choices)
                {
                    options.Add(choice.message.content);
                }
            });
        }

        public void addGPT(string message)
        {
            messages.Add(new Message("assistant", message));
        }
    }

    [System.Serializable]
    public class Message
    {
        public string role;
        public string content;

        public Message(string role, string content)
        {
            this.role = role;
            this.content = content;
        }
    }

    [System.Serializable]
    public class ChatRequest
    {
        public string model;
        public List<Message> messages;
        public int n;

        public ChatRequest(string model, List<Message> messages, int n)
        {
            this.model = model;
            this.messages = messages;
            this.n = n;
        }
    }

    [System.Serializable]
    public class Choice
    {
        public Message message;
    }

    [System.Serializable]
    public class ChatCompletion
    {
        public List<Choice> choices;
    }
}
