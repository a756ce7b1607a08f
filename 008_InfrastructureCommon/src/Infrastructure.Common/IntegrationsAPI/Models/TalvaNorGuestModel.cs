/*
 * Models reservation messages whose nested objects use snake_case keys, plus one short guest
 * record with JsonProperty names. Apart from TalvaNorGuestModelV2, these classes carry no
 * JsonProperty attributes. Newtonsoft therefore writes each property under its own name and, when
 * reading, matches keys by name ignoring case. MakeReservation holds summary fields and a Payload,
 * which can in turn hold a Reservation and a Reservation_alteration; all three use Guest_details.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class TalvaNorGuestModelV2
    {
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

    }

    /// <summary>
    /// Guest counts by kind. A missing count reads as 0, and a JSON null throws because the fields
    /// are non-nullable ints.
    /// </summary>
    public class Guest_details
    {
        public int number_of_adults { get; set; }
        public int number_of_children { get; set; }
        public int number_of_infants { get; set; }
        public int number_of_pets { get; set; }
    }

    public class Promotion_details
    {
        /// <summary>
        /// Amounts are kept as strings, native and USD side by side, so any arithmetic needs
        /// parsing first.
        /// </summary>
        public string amount_native { get; set; }
        public string amount_usd { get; set; }
        public string native_currency { get; set; }
        public string promotion_type { get; set; }
    }

    public class Pricing_rule_details
    {
        public string pricing_rule_type { get; set; }
        public string amount_native { get; set; }
        public string amount_usd { get; set; }
        public string native_currency { get; set; }
    }

    /// <summary>
    /// Carries a single Promotion_details object and a single Pricing_rule_details object, whereas
    /// Reservation carries lists of promotion_detail and pricing_rule_detail with the same fields.
    /// </summary>
    public class MakeReservation
    {
        public string confirmation_code { get; set; }
        public Guest_details guest_details { get; set; }
        public Promotion_details promotion_details { get; set; }
        public Pricing_rule_details pricing_rule_details { get; set; }
        /// <summary>
        /// guest_id is an int and listing_id a long here, but both are strings in Reservation, so
        /// copying between the two needs conversion.
        /// </summary>
        public int guest_id { get; set; }
        /// <summary>
        /// listing_base_price is an int here, while Reservation.base_price is a string.
        /// </summary>
        public int listing_base_price { get; set; }
        public long listing_id { get; set; }
        public int nights { get; set; }
        public int number_of_guests { get; set; }
        /// <summary>
        /// start_date is a string, not a DateTime, so its text is kept as sent.
        /// </summary>
        public string start_date { get; set; }
        public Payload payload { get; set; }
        public bool succeed { get; set; }
    }

    public class Payload
    {
        /// <summary>
        /// Nothing here ties action to which of reservation and reservation_alteration is set, so
        /// readers should null-check both.
        /// </summary>
        public Reservation reservation { get; set; }
        public Reservation_alteration reservation_alteration { get; set; }
        public string message_to_host { get; set; }
        public string action { get; set; }
    }

    public class Reservation
    {
        /// <summary>
        /// Timestamps such as booked_at are DateTime, while start_date, end_date and the check-in
        /// and check-out fields stay strings.
        /// </summary>
        public DateTime booked_at { get; set; }
        public DateTime updated_at { get; set; }
        public string cancellation_policy_category { get; set; }
        public string confirmation_code { get; set; }
        public DateTime created_at { get; set; }
        public string end_date { get; set; }
        public Guest_details guest_details { get; set; }
        public string guest_first_name { get; set; }
        /// <summary>
        /// guest_id, host_id and listing_id are strings here even when the JSON holds numbers;
        /// Newtonsoft turns such numbers into their text.
        /// </summary>
        public string guest_id { get; set; }
        public string guest_last_name { get; set; }
        /// <summary>
        /// A missing key leaves this list null rather than empty, and the same holds for every list
        /// in these classes.
        /// </summary>
        public IList<string> guest_phone_numbers { get; set; }
        public string guest_preferred_locale { get; set; }
        public string host_currency { get; set; }
        public string host_id { get; set; }
        public string base_price { get; set; }
        public string listing_id { get; set; }
        public int nights { get; set; }
        public IList<standard_fees_detail> standard_fees_details { get; set; }
        public string start_date { get; set; }
        public string status_type { get; set; }
        public string thread_id { get; set; }
        public IList<promotion_detail> promotion_details { get; set; }
        public IList<pricing_rule_detail> pricing_rule_details { get; set; }
        public string cancellation_policy_id { get; set; }
        public string cancellation_payout { get; set; }
        public string cancellation_host_fee { get; set; }
        public string host_fee_base { get; set; }
        public string host_fee_vat { get; set; }
        /// <summary>
        /// All payout, fee and tax amounts are strings, so parse them before comparing or summing.
        /// </summary>
        public string payout_amount { get; set; }
        public string payout_amount_before_taxes { get; set; }
        public string airbnb_collected_tax_amount { get; set; }
        public string pass_through_tax_amount_paid_to_host { get; set; }
        public string pass_through_tax_amount { get; set; }
        public string guest_fee_base { get; set; }
        public string guest_fee_vat { get; set; }
        public string paid_out_amount { get; set; }
        public string extra_guest_fee { get; set; }
        public string tax_withholding_amount { get; set; }
        public string suggested_door_code { get; set; }
        public bool is_airbnborg_stay { get; set; }
        public bool instant_booked { get; set; }
        public bool has_active_disaster { get; set; }
        public bool is_guest_verified { get; set; }
        public string guest_contextual_user_id { get; set; }
        public string host_contextual_user_id { get; set; }
        public string check_in_datetime { get; set; }
        public string check_out_datetime { get; set; }
        public string check_in_ends_at_datetime { get; set; }
        public string time_zone { get; set; }
        /// <summary>
        /// Elements are typed as object, so Newtonsoft fills them with JSON token objects such as
        /// JObject rather than typed details.
        /// </summary>
        public IList<object> airbnb_collected_tax_details { get; set; }
        public IList<object> pass_through_tax_details { get; set; }
        public IList<object> tax_withholding_details { get; set; }
    }


    public class standard_fees_detail
    {
        public string fee_type { get; set; }
        public string amount { get; set; }
    }

    public class transient_occupancy_tax_detail
    {
        public string tax_type { get; set; }
        public string amount_usd { get; set; }
        public string native_currency { get; set; }
        public string name { get; set; }
        public string amount_native { get; set; }
    }

    public class promotion_detail
    {
        public string promotion_type { get; set; }
        public string amount_usd { get; set; }
        public string amount_native { get; set; }
        public string native_currency { get; set; }
    }

    public class pricing_rule_detail
    {
        public string pricing_rule_type { get; set; }
        public string amount_usd { get; set; }
        public string amount_native { get; set; }
        public string native_currency { get; set; }
    }

    public class Reservation_alteration
    {
        /// <summary>
        /// id is an int, so a JSON number outside the int range makes deserialization throw.
        /// </summary>
        public int id { get; set; }
        public string confirmation_code { get; set; }
        public long listing_id { get; set; }
        /// <summary>
        /// created_at, response_at and updated_at are non-nullable DateTime, so a JSON null in any
        /// of them throws.
        /// </summary>
        public DateTime created_at { get; set; }
        public DateTime response_at { get; set; }
        public DateTime updated_at { get; set; }
        public string status { get; set; }
        public string initiated_by { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public int nights { get; set; }
        public Guest_details guest_details { get; set; }
        /// <summary>
        /// The _accurate amounts are strings like the Reservation amounts. This class adds
        /// listing_cleaning_fee_accurate, for which Reservation has no field.
        /// </summary>
        public string expected_payout_amount_accurate { get; set; }
        public string listing_base_price_accurate { get; set; }
        public string listing_cleaning_fee_accurate { get; set; }
        public string listing_cancellation_payout_accurate { get; set; }
        public string listing_cancellation_host_fee_accurate { get; set; }
        public IList<standard_fees_detail> standard_fees_details { get; set; }
        public IList<promotion_detail> promotion_details { get; set; }
        public IList<pricing_rule_detail> pricing_rule_details { get; set; }
        public string host_fee_base_accurate { get; set; }
        public string host_fee_vat_accurate { get; set; }
        public string expected_payout_amount_before_taxes_accurate { get; set; }
        public string airbnb_collected_tax_amount_accurate { get; set; }
        public string pass_through_tax_expected_amount_accurate { get; set; }
    }


}
