/*
 * Controls access to payment methods. Listing and viewing pass for every user, while create,
 * update and delete pass only when IsAdmin is true. The model passed in is not inspected.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Policies
{
    public static class PaymentMethodPolicy
    {
        public static bool ViewAny(IAuthorizable user)
        {
            return true;
        }

        public static bool View(IAuthorizable user, PaymentMethod model)
        {
            return true;
        }

        public static bool Create(IAuthorizable user)
        {
            return user.IsAdmin;
        }

        public static bool Update(IAuthorizable user, PaymentMethod model)
        {
            return user.IsAdmin;
        }

        public static bool Delete(IAuthorizable user, PaymentMethod model)
        {
            return user.IsAdmin;
        }
    }
}
