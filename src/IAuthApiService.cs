/*
 * Declares sign-in and token refresh as POST calls that send a body object. Neither call takes an
 * Authorization header, and results arrive as observables.
 */
using KinmasMaster.Models;
using Retrofit.HttpService.Builders;
using Retrofit.Interfaces;
using Retrofit.Methods;
using Retrofit.Parameters;
using UniRx;

public interface IAuthApiService {


    [Post("auth/signin")]
    IObservable<SighInDO> SignIn([Body] AccountDO account);
    [Post("auth/refresh")]
    IObservable<TokenDO> Refresh([Body] RefreshDO refresh);

}
