/*
 * Turns EWS response messages whose response class is Error into Ews2010ConnectorException, while
 * every other class passes. ValidateResponseAndThrowOnError checks each message in order and stops
 * at the first error, so later messages are not examined. A null response or message throws
 * ArgumentNullException; the operation string only labels the exception.
 */
using System;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal class EwsResponseValidator
    {
        public void ValidateResponseAndThrowOnError(BaseResponseMessageType response, string operation = "Operation")
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            foreach (var message in response.ResponseMessages.Items)
            {
                ValidateResponseMessageAndThrowOnError(message, operation);
            }
        }

        public void ValidateResponseMessageAndThrowOnError(ResponseMessageType responseMessage, string operation = "Operation")
        {
            if (responseMessage == null)
            {
                throw new ArgumentNullException("responseMessage");
            }

            if (responseMessage.ResponseClass != ResponseClassType.Error)
            {
                return;
            }

            throw new Ews2010ConnectorException(responseMessage, operation);
        }
    }
}
