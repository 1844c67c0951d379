namespace ClassPoints.Wpf
{
    public enum Role { Admin }

    /// <summary>The signed-in account and the names of the roles.</summary>
    public static class PermissionManager
    {
        /// <summary>The signed-in account; null before sign-in.</summary>
        public static Account Current;

        public static void SignIn(Account account)
        {
            Current = account;
        }

        /// <summary>The key that accounts.ini and audit.log store, e.g. admin.</summary>
        public static string RoleKey(Role role)
        {
            return role.ToString().ToLowerInvariant();
        }

        /// <summary>The name shown, e.g. 管理员.</summary>
        public static string RoleName(Role role)
        {
            return role == Role.Admin ? "管理员" : RoleKey(role);
        }
    }
}
