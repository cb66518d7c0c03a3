/*
 * Holds the current user and a database controller created at construction. Assigning User keeps
 * App.Log.UserId in step with it: the user's Id when a user is set, or an empty string when it is
 * cleared.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;

using DravoNor.ZENTENIA.SmartBusinessProvider.Model;


namespace DravoNor.ZENTENIA.SmartBusinessProvider {
    class ApplicationData {

        public UserEntity User {
            get {
                return user;
            }
            set {
                user = value;
                if ( user != null) {
                    App.Log.UserId = user.Id;
                } else {
                    App.Log.UserId = string.Empty;
                }
            }
        }
        private UserEntity user;

        public DatabaseController DB { get; set; } = null;
    

        public ApplicationData() {

            DB = new DatabaseController();
        }
    }
}
