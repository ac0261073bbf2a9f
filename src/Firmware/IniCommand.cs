/*
 * Holds a command byte array together with a response string and an optional comment; the values
 * are set only through the constructors and are exposed through get-only properties.
 */
namespace Firmware
{
    class IniCommand
    {
        private readonly byte[] _command = null;
        private readonly string _response = "";
        private readonly string _comment = "";

        public IniCommand(byte[] command, string response, string comment)
        {
            _command = command;
            _response = response;
            _comment = comment;
        }

        /// <summary>
        /// Leaves Comment as the empty string from its field initializer.
        /// </summary>
        public IniCommand(byte[] command, string response)
        {
            _command = command;
            _response = response;
        }
        public byte[] Command
        {
            get { return _command; }
        }

        public string Response
        {
            get { return _response; }
        }

        public string Comment
        {
            get { return _comment; }
        }
    }
}
