using System;

namespace VideoSource
{
    /// <summary>
    /// A message for the user about a camera, passed from the recording service to the client.
    /// </summary>
    [Serializable]
    public class UserMessage
    {
        public ConString camConParams;
        public string text = "";
        public UserMessageType messageType;
        public DateTime dateTime = DateTime.Now;

        public UserMessage()
        {
        }

        public UserMessage(ConString camConParams, string text, UserMessageType messageType)
        {
            this.camConParams = camConParams;
            this.text = text;
            this.messageType = messageType;
        }
    }
}
