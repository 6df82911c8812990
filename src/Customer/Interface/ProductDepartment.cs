/*
 * Unknown is the default value zero and the result for names that match nothing.
 */
namespace ZalraTix.Customer.Interface
{
    public enum ProductDepartment { Unknown, Dental, Medical }
}
