/*
 * Holds one mutable integer speed, which is zero in a default instance.
 */
namespace dataCon 
{
    public struct addBoom 
    {
        int _speed;
        public int speed { get => _speed; set => _speed = value; }
    }
}
