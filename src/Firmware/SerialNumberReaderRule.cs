using Utilities;

namespace Firmware
{
    /// <summary>
    /// Holds a list of serial number patterns; a serial matches if any pattern matches under
    /// wildcard comparison.
    /// </summary>
    class SerialNumberReaderRule : ReaderBaseRule
    {
        private readonly string[] _serialNumbers;

        public SerialNumberReaderRule(string[] serialNumbers) : base(ReaderRuleType.ReaderRuleSerialNumber)
        {
            _serialNumbers = serialNumbers;
        }

        public bool IsSerialNumberValid(string serialNumber)
        {
            return IsSerialNumberEqual(serialNumber);
        }

        /// <summary>
        /// Lets derived rules reuse the pattern matching while setting their own rule type.
        /// </summary>
        protected SerialNumberReaderRule(string[] serialNumbers, ReaderRuleType readerRuleType) : base(readerRuleType)
        {
            _serialNumbers = serialNumbers;
        }

        private bool IsSerialNumberEqual(string serialNumber)
        {
            bool serialNumberEqual = false;

            foreach (string serialNumberRule in _serialNumbers)
            {
                if (StringExtensions.WildCardIsEqual(serialNumberRule, serialNumber))
                {
                    serialNumberEqual = true;
                    break;
                }
            }

            return serialNumberEqual;
        }
    }
}
