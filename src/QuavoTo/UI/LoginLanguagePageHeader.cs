/*
 * Header for the login language screen that adds nothing to GNUIHeader.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuavoTo
{
    public class LoginLanguagePageHeader : GNUIHeader
    {

        public LoginLanguagePageHeader ()
        {
        }

    }
}
