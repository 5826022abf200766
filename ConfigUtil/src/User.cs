/*
 * Holds one account's id, password and directory id; the three-argument constructor tries AES
 * decryption of the password and keeps the given text when that returns null.
 */
namespace ConfigUtil
{
    public class User
    {
        public string? id { get; set; }
        public string? pw { get; set;}
        public string? dirId { get;set;}
        public User()
        {

        }

        public User(string id, string pw, string dirId)
        {
            this.id = id;
            var decryPw = CryptUtil.AES_decrypt(pw);
            if(decryPw == null) decryPw = pw;
            this.pw = decryPw;
            this.dirId = dirId;
        }

        public bool isValid()
        {
            return !String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(pw);
        }
    }
}
