/*
 * Two data shapes that each carry only a string id.
 */
namespace IxviVex.WebApi
{
    public class ContactID
    {
        public string id { get; set; }
    }

    public class ActRecord
    {
        public string id { get; set; }
    }
}
