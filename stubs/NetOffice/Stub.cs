// Stand-in for NetOffice.
namespace NetOffice
{
}
