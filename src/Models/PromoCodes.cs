/*
 * A redeemable code. Once IsUsed is set, a second redemption of the same code is refused.
 */
namespace TheChefDay.Models
{
    public class PromoCodes
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool IsUsed { get; set; }
    }
}
