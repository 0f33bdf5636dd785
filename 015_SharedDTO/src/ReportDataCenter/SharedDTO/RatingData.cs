/*
 * Nullable scores per area, so a missing score differs from zero; six field names match
 * EOtherExamDataType members.
 */
namespace ReportsWebServer.SharedDTO
{
    public class RatingData
    {
        public int? Driving;

        public int? TrafficLaws;

        public int? Гостехнадзор;

        public int? ДОПОГ;

        public int? ЭксплуатацияПодъемныхСооружений;

        public int? ОхранаТруда;

        public int? ПожарнаяБезопасность;

        public int? Электробезопасность;
    }
}
