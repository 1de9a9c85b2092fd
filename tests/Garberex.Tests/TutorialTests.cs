namespace Garberex.Tests
{
}
