namespace DorsaTia.App.Localization;

/// <summary>
/// Text holders the profile editor binds its month rows to
/// (<c>{x:Static loc:RpProfileAvoidsMonthsRow1.Instance}</c>). No translation exists for them,
/// so each entry shows its own name, as missing translations show their key.
/// </summary>
public abstract class RpProfileAvoidsMonthsRow
{
    public string R_ => nameof(R_);
    public string Ra => nameof(Ra);
    public string Rb => nameof(Rb);
    public string Rc => nameof(Rc);
    public string Rd => nameof(Rd);
    public string Re => nameof(Re);
    public string Rf => nameof(Rf);
    public string Rg => nameof(Rg);
    public string Rh => nameof(Rh);
    public string Ri => nameof(Ri);
    public string Rj => nameof(Rj);
    public string Rk => nameof(Rk);
    public string Rl => nameof(Rl);
    public string Rm => nameof(Rm);
    public string Rn => nameof(Rn);
    public string Ro => nameof(Ro);
    public string Rp => nameof(Rp);
    public string Rq => nameof(Rq);
    public string Rr => nameof(Rr);
    public string Rs => nameof(Rs);
    public string Rt => nameof(Rt);
    public string Ru => nameof(Ru);
    public string Rv => nameof(Rv);
    public string Rw => nameof(Rw);
    public string Rx => nameof(Rx);
    public string Ry => nameof(Ry);
    public string Rz => nameof(Rz);
}

public sealed class RpProfileAvoidsMonthsRow1 : RpProfileAvoidsMonthsRow
{
    public static RpProfileAvoidsMonthsRow1 Instance { get; } = new();
}

public sealed class RpProfileAvoidsMonthsRow2 : RpProfileAvoidsMonthsRow
{
    public static RpProfileAvoidsMonthsRow2 Instance { get; } = new();
}
