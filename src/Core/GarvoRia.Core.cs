namespace GarvoRia.Core
{
}
