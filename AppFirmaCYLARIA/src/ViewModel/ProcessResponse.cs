/*
 * Deserializes a JSON string into a Message object with Json.NET's JsonConvert.
 */
using System;
using AppFirmaCYLARIA.Model;

namespace AppFirmaCYLARIA.ViewModel
{
    class ProcessResponse
    {
        public static Message deserealizeJsonMessage(String json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Message>(json);
        }
    }
}
