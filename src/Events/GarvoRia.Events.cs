namespace GarvoRia.Events
{
}
