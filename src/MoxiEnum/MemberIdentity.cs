namespace MoxiEnum {
    /// <summary>
    /// The signed-in account's role (member_identity of the sign-in answer and the member tables).
    /// Normal and User are two names of the plain team member.
    /// </summary>
    public enum MemberIdentity {
        Normal = 0,
        User = 0,
        SiteManager = 1,
        DALNETRO = 2,
        TeamManager = 3
    }
}
