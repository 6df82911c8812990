/*
 * Medical practice record; unlike DentalSys, it carries a ClientId.
 */
namespace ZalraTix.Entity
{
    public class MedicalSys
    {
        /// <summary>
        /// Matched exactly by UpdateMedicalSysCommand, which then replaces ClientId and
        /// BusinessName.
        /// </summary>
        public string Snum { get; set; }
        public string BusinessName { get; set; }
        public string Street { get; set; }
        public string ClientId { get; set; }
        public string CityProvState { get; set; }
        public string PostalZipCode { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
