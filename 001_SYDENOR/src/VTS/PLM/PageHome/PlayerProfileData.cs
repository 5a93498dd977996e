
/*
 * Player profile data: on creation it reads the first name, last name, login and image strings
 * from Data.
 */
namespace SYDENOR.VTS.PLM.PageHome
{
    public class PlayerProfileData : ProfileData
    {
        protected override void Create(bool isNew)
        {
            FirstName = Data.GetStringData("firstName");
            LastName = Data.GetStringData("lastName");
            Login = Data.GetStringData("login");
            Image = Data.GetStringData("image");
        }
    }
}
