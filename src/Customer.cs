/*
 * A customer record with contact details, filled from the Customers table.
 */
namespace RestaurantPOS;

public class Customer
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string Address { get; set; }
}
