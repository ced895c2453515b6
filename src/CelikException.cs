/*
 * Wraps an integer status code in an exception and turns that code into fixed English or Serbian
 * text on demand. The constructor stores the message and the code, EIDErrorCode exposes the code
 * read-only, and each description property switches on EIDErrorCode rather than on the field, so
 * both describe the same stored value. No text is cached, so every read runs its switch again.
 */
namespace CelikNET
{
    /// <summary>
    /// Sealed, so no subclass can be derived, and the single constructor means every instance is
    /// created with both a message and a code.
    /// </summary>
    public sealed class CelikException : System.Exception
    {
        /// <summary>
        /// Assigned only in the constructor and never changed afterwards, because the class has no
        /// setter and no other assignment to it.
        /// </summary>
        int _EIDErrorCode;
        
        /// <summary>
        /// The message goes to System.Exception unchanged and does not depend on the code, so
        /// Message and the description properties can disagree.
        /// </summary>
        public
        CelikException(string message, int ErrorCode)
            :
            base(message)
        {
            _EIDErrorCode = ErrorCode;
        }

        public
        int
        EIDErrorCode
        {
            get
            {
                return _EIDErrorCode;
            }
        }

        /// <summary>
        /// Maps codes -13 through 0 to fixed English text, and any other value, whether positive or
        /// below -13, falls to the default. For example, a code of -7 returns "Card missing", while
        /// 5 or -14 return the catch-all message.
        /// </summary>
        public
        string
        EIDErrorDescriptionEn
        {
            get
            {
                switch ( EIDErrorCode )
                {
                    case -13:   // EID_SECURITY_CERT             
                        return     "Security format check certificate error";
                        
                    case -12:   // EID_SECURITY_CARD             
                        return     "Card security format check error";
                        
                    case -11:   // EID_LACK_DATA                 
                        return     "Data missing";
                        
                    case -10:   // EID_OPEN_SESSION              
                        return     "Unable to open session";

                    case -9 :   // EID_WRONG_CARD                
                        return     "Card mismatch";
                        
                    case -8 :   // EID_UNKNOWN_CARD              
                        return     "Card unknown";

                    case -7 :   // EID_NO_CARD                   
                        return     "Card missing";

                    case -6 :   // EID_READER_ERROR              
                        return     "Reader error";
                        
                    case -5 :   // EID_OPERATION_EX              
                        return     "Unable to execute";

                    case -4 :   // EID_INIT                      
                        return     "Not initialized";

                    case -3 :   // EID_API_REVISION              
                        return     "Version not supported";

                    case -2 :   // EID_INVALID_PARAMETER         
                        return     "Invalid parameter";

                    case -1 :   // EID_ERROR                     
                        return     "General error";

                    // Zero is matched like the other codes and yields a success text, even though
                    // an exception is carrying it.
                    case 0 :    // EID_OK                        
                        return     "Operation completed succesfully";

                    // Catches every code outside the handled range, so the property never returns
                    // null.
                    default:
                        return     "Unknown error, consult documentation";
                }
            }
        }

        /// <summary>
        /// Serbian counterpart to EIDErrorDescriptionEn, keyed by the same fourteen case labels
        /// plus a default. Any change to the set of codes has to be made in both switches to keep
        /// the two languages aligned.
        /// </summary>
        public
        string
        EIDErrorDescriptionSr
        {
            get
            {
                // Switches on the same property as the English version, so for any code both
                // descriptions come from the same case label or both from the default.
                switch ( EIDErrorCode )
                {
                    case -13:   // EID_SECURITY_CERT
                        return "Грешка при провери сертификата на картици";

                    case -12:   // EID_SECURITY_CARD             
                        return "Сигурносна грешка у формату картице";

                    case -11:   // EID_LACK_DATA                 
                        return "Подаци нису присутни на картици";

                    case -10:   // EID_OPEN_SESSION              
                        return "Библиотека не може да отвори сесију";

                    case -9:    // EID_WRONG_CARD                
                        return "Погрешна картица у читачу";

                    case -8:    // EID_UNKNOWN_CARD              
                        return "Непозната картица у читачу";

                    case -7:    // EID_NO_CARD                   
                        return "Картица није присутна у читачу";

                    case -6:    // EID_READER_ERROR              
                        return "Грешка у читачу картица";

                    case -5:    // EID_OPERATION_EX              
                        return "Библиотека не може извршити операцију";

                    case -4:    // EID_INIT                      
                        return "Библиотека није иницијализована";

                    case -3:    // EID_API_REVISION              
                        return "Ова верзија API-a није подржана";

                    case -2:    // EID_INVALID_PARAMETER         
                        return "Неисправан параметар";

                    case -1:    // EID_ERROR                     
                        return "Општа грешка";

                    case 0:     // EID_OK                        
                        return "Операција успешно завршена";

                    default:
                        // Returned for every code without its own case, mirroring the English
                        // default.
                        return "Непозната грешка, консултујте документацију";
                }
            }
        }
    }
}
