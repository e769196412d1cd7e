namespace RestaurantPOS.Models;

public class VacationDateRow
{
    public DateTime VacationDate { get; set; }
}
