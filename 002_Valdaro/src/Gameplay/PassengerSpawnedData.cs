/*
 * Carries a spawned passenger, its session, its platform and its spawn number as one value; each
 * property is set only by the constructor.
 */
namespace Valdaro.Gameplay
{
    public class PassengerSpawnedData
    {
        public IPassenger Passenger { get; private set; }
        public IStageSession Session { get; private set; }
        public IPlatform Platform { get; private set; }
        public int PassengerNumber { get; private set; }

        public PassengerSpawnedData(IStageSession session, IPassenger passenger, IPlatform platform, int number)
        {
            PassengerNumber = number;
            Passenger = passenger;
            Session = session;
            Platform = platform;
        }
    }
}
