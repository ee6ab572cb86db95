/*
 * Holds one saved sign-in record; its strings start empty, not null.
 */
namespace JalviTix.Models;

public class Credentials
{
    public int Id { get; set; }
    public string Tenant { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string Secret { get; set; } = "";
}
