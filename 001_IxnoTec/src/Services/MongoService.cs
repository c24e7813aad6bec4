/*
 * Connects once to a MongoDB server on the local machine and exposes the Cyrivel database through
 * a static field. The database field stays null until InitializeService runs, and a second call
 * replaces both client and database.
 */
using MongoDB.Driver;

namespace IxnoTec.Services {
    public static class MongoService {
        static MongoClient client;
        public static IMongoDatabase database;

        public static void InitializeService() {

            // No port is set, so the driver's default port 27017 is used. The user is
            // authenticated against the admin database.
            var mongoClientSettings = new MongoClientSettings {
                Scheme = MongoDB.Driver.Core.Configuration.ConnectionStringScheme.MongoDB,
                Server = new MongoServerAddress("127.0.0.1"),
                Credential = MongoCredential.CreateCredential(
                    "admin",
                    "YOUR_MONGO_USER",
                    "YOUR_MONGO_PASSWORD"
                )
            };
            client = new MongoClient(mongoClientSettings);
            database = client.GetDatabase("Cyrivel");

        }
    }
}
