// Plays the Node.js app's part: loads ObviVan.Smse.dll through Edge.js, calls Startup.Invoke with
// the file's "invoke" object, then each named function of the returned object in order, and prints
// each call with its result (or its error) as JSON.
//   node run.js FILE    FILE: {"invoke": {...}, "calls": [["FunctionName", {...params}], ...]}
const fs = require('fs');
const path = require('path');
const edge = require('edge-js');

const file = JSON.parse(fs.readFileSync(process.argv[2], 'utf8'));
const invoke = edge.func({
    assemblyFile: path.join(__dirname, '..', 'bin', 'ObviVan.Smse.dll'),
    typeName: 'ObviVan.Smse.Startup',
    methodName: 'Invoke'
});
const call = (fn, arg) => new Promise((resolve, reject) =>
    fn(arg, (error, result) => (error ? reject(error) : resolve(result))));

(async () => {
    const target = await call(invoke, file.invoke);
    console.log(JSON.stringify({ call: 'Invoke', result: Object.keys(target) }));
    for (const [name, params] of file.calls) {
        try {
            console.log(JSON.stringify({ call: name, result: await call(target[name], params) }));
        } catch (error) {
            console.log(JSON.stringify({ call: name, error: String((error && error.message) || error) }));
        }
    }
    process.exit(0);
})().catch((error) => {
    console.log(JSON.stringify({ call: 'Invoke', error: String((error && error.message) || error) }));
    process.exit(1);
});
